/*
 * Unpacks a byte payload from a stream. The stream starts with a header: three bytes that are
 * skipped, then a flag byte stored inverted. Depending on the flags, the rest is DES-decrypted,
 * then deflate-decompressed, or returned raw. Decryption and decompression write into two static
 * MemoryStreams that every call reuses, so Unbox serialises calls with a lock and copies the
 * result out before returning. When the header carries an all-zero key, the key comes from the
 * executing assembly's public key token.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Globalization;
using System.IO.Compression;

namespace A
{
    internal class TEX
    {
        /// <summary>
        /// Guards the shared static buffers. Without it, two calls at once would overwrite each
        /// other's output.
        /// </summary>
        private static readonly object thisLock;
        /// <summary>
        /// The int.MinValue and int.MaxValue values act as markers meaning "size the buffer from
        /// the stream" in the capacity checks.
        /// </summary>
        private static readonly int DefaultDeflationFileSize;
        private static readonly int DefaultInflationFileSize;
        /// <summary>
        /// Both buffers are created once in the static constructor and reused by every call, so the
        /// contents returned by one call are overwritten by the next.
        /// </summary>
        private static readonly MemoryStream inflationBuffer;
        private static readonly MemoryStream deflationBuffer;
        private static readonly byte CipherVersionNumber;

        static TEX()
        {
            TEX.inflationBuffer = null;
            TEX.deflationBuffer = null;
            TEX.DefaultInflationFileSize = int.MaxValue;
            TEX.DefaultDeflationFileSize = int.MinValue;
            TEX.inflationBuffer = new MemoryStream(0);
            TEX.deflationBuffer = new MemoryStream(0);
            TEX.thisLock = new object();
        }

        public TEX()
        {
        }
        private static string GetAssemblyName(Assembly assembly)
        {
            string n = assembly.FullName;

            int index = n.IndexOf(',');
            if (index >= 0)
            {
                n = n.Substring(0, index);
            }

            return n;
        }

        /// <summary>
        /// Finds "PublicKeyToken=" or its lowercase form and skips its 15 characters. It returns an
        /// empty array when there is no token or the token is null. Otherwise it parses the next 16
        /// hex characters and reverses the little-endian bytes into written order, so
        /// "b77a5c561934e089" becomes b7 7a 5c 56 19 34 e0 89. Any exception, such as a name too
        /// short for 16 characters, gives null.
        /// </summary>
        private static byte[] GetAssemblyUniqueKey(Assembly assembly)
        {
            try
            {
                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");

                if (index < 0)
                {
                    index = fullName.IndexOf("publickeytoken=");
                }

                if (index < 0)
                {
                    return new byte[0];
                }

                index += 15;
                if (fullName[index] == 'n' || fullName[index] == 'N')
                {
                    return new byte[0];
                }

                string token = fullName.Substring(index, 16);
                long value = long.Parse(token, NumberStyles.HexNumber);
                byte[] bytes = BitConverter.GetBytes(value);
                Array.Reverse(bytes);
                return bytes;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Always asks UnboxCore for container version 97 and holds the lock for the whole
        /// unpacking.
        /// </summary>
        internal static byte[] Unbox(Stream inputStream)
        {
            byte[] result;
            lock (TEX.thisLock)
            {
                result = TEX.UnboxCore(97L, inputStream);
            }

            return result;
        }

        /// <summary>
        /// If taking the locked path throws HostProtectionException, the method calls UnboxCore
        /// directly without the lock.
        /// </summary>
        internal static byte[] Unbox(long requestedVersion, Stream inputStream)
        {
            try
            {
                return TEX.Unbox(inputStream);
            }
            catch (HostProtectionException)
            {
                return TEX.UnboxCore(97L, inputStream);
            }
        }

        internal static byte[] UnboxCore(long requestedContainerVersion, Stream inputStream)
        {
            Stream source = inputStream;
            MemoryStream result = null;
            // Runs three times (i = 1, 2, 3), skipping the first three header bytes without
            // checking them.
            for (int i = 1; i < 4; i++)
            {
                inputStream.ReadByte();
            }

            byte flags = (byte)inputStream.ReadByte();
            // The flag byte is stored inverted. For example, a stored 0xF5 becomes 0x0A, which
            // sets both bit 2 (DES) and bit 8 (deflate).
            flags = (byte)~flags;

            if ((flags & 2) != 0)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                // The header holds the 8-byte IV first, then the 8-byte key, immediately after the
                // flag byte.
                inputStream.Read(iv, 0, 8);

                des.IV = iv;
                byte[] key = new byte[8];
                inputStream.Read(key, 0, 8);
                bool keyIsEmpty = true;

                foreach (byte keyByte in key)
                {
                    if (keyByte != 0)
                    {
                        keyIsEmpty = false;
                        break;
                    }
                }

                // When every key byte read is zero, the assembly's token bytes are used as the key
                // instead.
                if (keyIsEmpty)
                {
                    key = TEX.GetAssemblyUniqueKey(Assembly.GetExecutingAssembly());
                }

                des.Key = key;
                if (TEX.inflationBuffer == null)
                {
                    if (TEX.DefaultInflationFileSize == int.MaxValue)
                    {
                        TEX.inflationBuffer.Capacity = (int)inputStream.Length;
                    }
                    else
                    {
                        TEX.inflationBuffer.Capacity = TEX.DefaultInflationFileSize;
                    }
                }

                // Clearing the length and position lets the shared buffer be reused without
                // leftover bytes from an earlier call.
                TEX.inflationBuffer.SetLength(0L);
                TEX.inflationBuffer.Position = 0L;
                ICryptoTransform decryptor = des.CreateDecryptor();

                int blockSize = decryptor.InputBlockSize;
                byte[] outputBlock = new byte[decryptor.OutputBlockSize];
                byte[] inputBlock = new byte[decryptor.InputBlockSize];
                int position = (int)inputStream.Position;
                // Whole blocks are decrypted only while more data remains after them, so the last
                // piece goes to TransformFinalBlock, which handles padding. For example, with
                // 8-byte blocks and 24 bytes left, the loop decrypts 16 and the final call takes
                // the last 8.
                for (; position + blockSize < inputStream.Length; position += blockSize)
                {
                    inputStream.Read(inputBlock, 0, blockSize);

                    int written = decryptor.TransformBlock(inputBlock, 0, blockSize, outputBlock, 0);

                    TEX.inflationBuffer.Write(outputBlock, 0, written);
                }

                inputStream.Read(inputBlock, 0, (int)(inputStream.Length - position));
                byte[] finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(inputStream.Length - position));

                TEX.inflationBuffer.Write(finalBlock, 0, finalBlock.Length);
                // Rewinding the decrypted buffer and making it the source lets the deflate step
                // read plaintext when both flags are set.
                source = TEX.inflationBuffer;
                source.Position = 0L;
                result = TEX.inflationBuffer;
            }

            if ((flags & 8) != 0)
            {
                if (TEX.deflationBuffer == null)
                {
                    if (TEX.DefaultDeflationFileSize == int.MinValue)
                    {
                        TEX.deflationBuffer.Capacity = (int)source.Length * 2;
                    }
                    else
                    {
                        TEX.deflationBuffer.Capacity = TEX.DefaultDeflationFileSize;
                    }
                }

                TEX.deflationBuffer.SetLength(0L);
                TEX.deflationBuffer.Position = 0L;
                DeflateStream deflateStream = new DeflateStream(source, CompressionMode.Decompress);
                // Reads decompressed data in 1000-byte chunks and stops after the first read that
                // returns fewer than 1000 bytes.
                int chunkSize = 1000;
                byte[] chunk = new byte[chunkSize];
                int read;
                do
                {
                    read = deflateStream.Read(chunk, 0, chunkSize);
                    if (read > 0)
                    {
                        TEX.deflationBuffer.Write(chunk, 0, read);
                    }
                }
                while (read >= chunkSize);

                result = TEX.deflationBuffer;
            }

            // ToArray copies the shared buffer, so the returned array is not affected when a later
            // call reuses the buffer.
            if (result != null)
            {
                return result.ToArray();
            }

            // With neither flag set, the bytes after the header are returned unchanged.
            byte[] rest = new byte[inputStream.Length - inputStream.Position];
            inputStream.Read(rest, 0, rest.Length);

            return rest;
        }
    }
}
