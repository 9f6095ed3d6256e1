/*
 * Gathers small stateless helpers: hex digests of strings, a file delete that retries, and a join
 * of device paths with '/'. Each call stands alone.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ZALRELIN.Common
{
    public static class HashHelper
    {
        public static string ComputeSHA1(string value, Encoding encoding, bool lowerCase)
        {
            // ToHexString gives two uppercase characters per byte, so the SHA-1 result is 40
            // characters, lowered only when lowerCase is true.
            string hex = Convert.ToHexString(SHA1.HashData(encoding.GetBytes(value)));
            return lowerCase ? hex.ToLowerInvariant() : hex;
        }

        public static string ComputeUTF8StrMD5(string value)
        {
            // Hashes the UTF-8 bytes with MD5 and returns 32 lowercase hex characters.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
        }
    }

    public static class FileUtils
    {
        /// <summary>
        /// Deletes a file, trying again up to retries more times; failures are logged, not thrown.
        /// </summary>
        public static bool SafeDeleteFile(string fileName, int retries)
        {
            // i counts failed attempts: a throw with i below retries sleeps 100 ms and tries
            // again, so retries 2 allows three attempts and 200 ms of waiting, and retries 0 or
            // less allows one. A file that is already gone counts as deleted.
            for (int i = 0; ; i++)
            {
                try
                {
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    if (i >= retries)
                    {
                        Loger.WriteLine("SafeDeleteFile " + fileName + " failed: " + e.Message, LogLevel.LOGLVL_ERROR);
                        return false;
                    }
                    Thread.Sleep(100);
                }
            }
        }
    }
}

namespace System.IO
{
    /// <summary>
    /// Joins device paths with '/', whatever the host's separator.
    /// </summary>
    public static class UnixPath
    {
        public static string Combine(string path, string path2)
        {
            // An empty side yields the other unchanged, so ("", "b") gives "b".
            if (string.IsNullOrEmpty(path))
            {
                return path2;
            }
            if (string.IsNullOrEmpty(path2))
            {
                return path;
            }
            // Slashes at the seam collapse to one: "a/" and "/b" give "a/b", and "/" with "x"
            // gives "/x".
            return path.TrimEnd('/') + "/" + path2.TrimStart('/');
        }
    }
}
