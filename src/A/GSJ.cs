/*
 * Moves data between local memory or files and paths reached through a WEB's EB member, using OZ
 * calls that share one long handle per transfer. Outgoing data goes in chunks of at most 20971520
 * bytes, and incoming data in chunks of at most 5242880 bytes, which are written to a new local
 * file. The remaining methods walk a folder tree recursively and lean on the WEB's own DB, EB and
 * HB members. They either gather file names with optional extension and folder-name filters or
 * remove entries depth-first. The static StopWrite flag is checked before and during reads and
 * while listing, so setting it stops that work for all callers.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace A
{
    /// <summary>
    /// 文件操作
    /// </summary>
    [VSK]
    internal static class GSJ
    {
        /// <summary>
        /// 查找文件夹时，是否需要停止线程，true为需要停止
        /// </summary>
        internal static bool StopWrite = false;
        /// <summary>
        /// 设置是否需要停止线程
        /// </summary>
        [VSK]
        public static void I(WEB I, bool Z)
        {
            // The WEB argument is ignored. StopWrite is one process-wide flag, so setting it halts reads
            // and folder searches for every device at once, and it stays set until cleared here.
            StopWrite = Z;
        }
        /// <summary>
        /// 将二进制数据写入设备文件，这里需要进行分块处理，每块最大20M，1024^2 * 20 = 20971520
        /// </summary>
        [VSK]
        public static bool I(WEB I, byte[] Z, string AB)
        {
            bool success = true;
            long fileHandle = 0;
            int blockSize = 20971520;
            // One 20971520-byte buffer is allocated per call, even for small data, and reused for
            // every chunk.
            byte[] buffer = new byte[blockSize];
            // Null or empty data returns true without any OZ call, so no device-side path is
            // touched.
            if (Z == null || Z.Length <= 0)
            {
                OUK.I(BUJ.I(700), NUK.IllIlIIllIllIl);
                return true;
            }
            try
            {
                // Only the status of the OZ.I call on the next line, which fills fileHandle,
                // decides whether sending goes ahead.
                int status = OZ.Z(I.EB, AB);
                status = OZ.I(I.EB, AB, PEB.IllIllIllIlllI, 0, ref fileHandle);
                if (status != 0)
                {
                    return false;
                }
                long remaining = Z.Length;
                int chunkSize = blockSize;
                // Example with 52428800 bytes: chunks of 20971520, 20971520 and 10485760, with
                // remaining going 52428800, 31457280, 10485760, 0; offset advances by the chunk
                // just sent.
                for (int offset = 0; offset < Z.Length; offset += chunkSize)
                {
                    if (remaining > blockSize)
                    {
                        Array.Copy(Z, offset, buffer, 0, blockSize);
                        chunkSize = buffer.Length;
                    }
                    else
                    {
                        // The last chunk fills only the front of the reused buffer, and chunkSize
                        // makes OZ.I send just those bytes, not leftovers from the previous chunk.
                        Array.Copy(Z, offset, buffer, 0, remaining);
                        chunkSize = (int)remaining;
                    }
                    // A non-zero status stops the loop with false, and the handle still goes to
                    // OZ.AB below.
                    status = OZ.I(I.EB, fileHandle, buffer, chunkSize);
                    if (status != 0)
                    {
                        success = false;
                        break;
                    }
                    remaining = remaining - chunkSize;
                }
                // The status from OZ.AB does not change the returned value.
                status = OZ.AB(I.EB, fileHandle);
            }
            catch (System.Exception ex)
            {
                OUK.I(FUJ.I(BUJ.I(767), ex.Message), NUK.IllIlIIllIllIl);
                success = false;
            }
            finally
            {
                // Drops the buffer reference and forces a collection on every exit from the try,
                // including the early return on a failed open.
                buffer = DUJ.I;
                GC.Collect();
            }
            return success;
        }
        /// <summary>
        /// 将本地文件写入设备文件，这里需要进行分块处理，每块最大20M，1024^2 * 20 = 20971520
        /// </summary>
        [VSK]
        public static bool I(WEB I, string Z, string AB)
        {
            bool success = true;
            long fileHandle = 0;
            try
            {
                int status = OZ.Z(I.EB, AB);
                status = OZ.I(I.EB, AB, PEB.IllIllIllIlllI, 0, ref fileHandle);
                if (status != 0)
                {
                    return false;
                }
                int blockSize = 20971520;
                // The local file's length sets remaining, and the same chunk arithmetic as the
                // byte-array overload applies, with each chunk read into a buffer from
                // EUJ.I(blockSize).
                using (FileStream source = new FileStream(Z, FileMode.Open))
                {
                    long remaining = source.Length;
                    byte[] buffer = EUJ.I(blockSize);
                    int chunkSize = blockSize;
                    // The loop ends when Position reaches Length or on the first non-zero status.
                    while (source.Position < source.Length)
                    {
                        if (remaining > blockSize)
                        {
                            int bytesRead = source.Read(buffer, 0, blockSize);
                            chunkSize = buffer.Length;
                        }
                        else
                        {
                            int bytesRead = source.Read(buffer, 0, (int)remaining);
                            chunkSize = (int)remaining;
                        }
                        status = OZ.I(I.EB, fileHandle, buffer, chunkSize);
                        if (status != 0)
                        {
                            success = false;
                            break;
                        }
                        long position = source.Seek(source.Position, SeekOrigin.Begin);
                        remaining = remaining - chunkSize;
                    }
                    buffer = DUJ.I;
                    source.Flush();
                    source.Close();
                    status = OZ.AB(I.EB, fileHandle);
                }
            }
            catch (System.Exception ex)
            {
                OUK.I(FUJ.I(BUJ.I(767), ex.Message), NUK.IllIlIIllIllIl);
                success = false;
            }
            return success;
        }
        /// <summary>
        /// 读取设备文件到本地，这里需要进行分块处理，每块最大5M，1024^2 * 5 = 5242880
        /// </summary>
        [VSK]
        public static bool Z(WEB I, string Z, string AB)
        {
            // Checked before any local change, so a call made while StopWrite is set leaves the
            // local file untouched.
            if (StopWrite)
            {
                OUK.I(BUJ.I(816), NUK.IllIlIIllIllIl);
                return false;
            }
            bool success = true;
            long fileHandle = 0;
            int blockSize = 5242880;
            try
            {
                try
                {
                    // The old local file is removed first because FileMode.CreateNew below throws
                    // if the file exists; if the delete fails, that throw reaches the outer catch
                    // and the method returns false.
                    if (System.IO.File.Exists(AB))
                    {
                        System.IO.File.Delete(AB);
                    }
                }
                catch (System.Exception deleteError)
                {
                    OUK.I(LUJ.I(BUJ.I(855), AB, deleteError.Message), NUK.IllIlIIllIllIl);
                }
                // A non-zero status is passed to OUK.I with the path and returns false before the
                // local file is created, though the old copy is already gone by then.
                int status = OZ.I(I.EB, Z, PEB.IllIllIlIllllI, 0, ref fileHandle);
                if (status != 0)
                {
                    OUK.I(MUJ.I(BUJ.I(932), Z, BUJ.I(979), status.ToString()), NUK.IllIlIIllIllIl);
                    return false;
                }
                using (FileStream target = new FileStream(AB, FileMode.CreateNew))
                {
                    // bytesRead goes in by ref as the size to request and, as the Write below
                    // relies on, comes back as the count received.
                    int bytesRead = blockSize;
                    byte[] buffer = EUJ.I(blockSize);
                    while (true)
                    {
                        status = OZ.I(I.EB, fileHandle, buffer, ref bytesRead);
                        // A zero count ends the loop normally; a non-zero status ends it with false.
                        if (status != 0 || bytesRead == 0)
                        {
                            success = status == 0;
                            break;
                        }
                        target.Write(buffer, 0, bytesRead);
                        target.Flush();
                        OZ.BB(I.EB, fileHandle);
                        // A stop mid-read keeps the chunks already written, leaving a partial
                        // local file, and returns false.
                        if (StopWrite)
                        {
                            success = false;
                            break;
                        }
                    }
                    // The status from OZ.AB is not checked; success keeps the value set in the
                    // loop.
                    status = OZ.AB(I.EB, fileHandle);
                    target.Close();
                }
            }
            catch (System.Exception ex)
            {
                OUK.I(FUJ.I(BUJ.I(1014), ex.Message), NUK.IllIlIIllIllIl);
                success = false;
            }
            return success;
        }
        /// <summary>
        /// 删除文件或者文件夹
        /// </summary>
        [VSK]
        public static bool I(WEB I, string Z, string[] AB = null)
        {
            // Returns true on every path; whether anything was removed is not reported.
            bool result = true;
            //如果当前是文件，则直接删除
            if (GSJ.I(I, Z, null, null, KUJ.I).Length <= 0)
            {
                // Z is treated as a single entry when the recursive listing, with no filters and
                // KUJ.I as the DNC, finds nothing under it.
                bool canDelete = true;
                if (AB != null)
                {
                    if (AB.Length > 0)
                    {
                        foreach (string excludedPath in AB)
                        {
                            // Exclusions match only the exact path, ignoring case; unlike the
                            // folder filter of the listing method, a substring does not count.
                            if (excludedPath.ToLower() == Z.ToLower())
                            {
                                canDelete = false;
                                break;
                            }
                        }
                    }
                }
                if (canDelete)
                {
                    // Passing true skips the I.HB check in the other overload.
                    bool deleted = GSJ.I(I, Z, true);
                }
                return result;
            }
            //可能获取到的是文件夹
            string[] subFolders = I.DB(Z);
            // Otherwise each name from I.DB(Z) is processed recursively with the same exclusion
            // list; on this branch Z itself is not passed to the deleting overload.
            if (subFolders.Length > 0)
            {
                foreach (string subFolder in subFolders)
                {
                    GSJ.I(I, subFolder, AB);
                }
            }
            return result;
        }
        /// <summary>
        /// 删除文件或者文件夹里面的所有文件
        /// </summary>
        [VSK]
        public static bool I(WEB I, string Z, bool AB = false)
        {
            // Unless AB is true, the method returns true at once when I.HB(Z) is false; AB is
            // passed on to every recursive call.
            if (!AB)
            {
                if (!I.HB(Z))
                {
                    return true;
                }
            }
            bool result = true;
            //删除文件夹里面的所有文件
            string[] files = I.EB(Z);
            if (files.Length > 0)
            {
                // The first false result on a file stops this loop, but the subfolder step and the
                // final call still run.
                foreach (string file in files)
                {
                    result = I.DB(file);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            //删除子文件夹里面的所有文件
            string[] subFolders = I.DB(Z);
            if (subFolders.Length > 0)
            {
                foreach (string subFolder in subFolders)
                {
                    bool deleted = GSJ.I(I, subFolder, AB);
                }
            }
            // The result of this last call is what the method returns, so an earlier false from a
            // file does not show if this call returns true.
            return I.DB(Z);
        }
        /// <summary>
        /// 查找文件夹的文件
        /// </summary>
        [VSK]
        public static string[] I(WEB I, string Z, string[] AB = null, string[] BB = null, DNC CB = null)
        {
            List<string> found = new List<string>();
            found.Clear();
            // Files directly under Z come first in the result, then each subfolder's results in
            // the order the folders are listed.
            string[] files = GSJ.I(I, Z, XEB.IllIllIllIlllI, CB, IUJ.I);
            if (BB != null)
            {
                foreach (string file in files)
                {
                    // When StopWrite is set, the walk stops and returns what it has gathered so far.
                    if (StopWrite)
                    {
                        break;
                    }
                    bool matched = false;
                    string extension = System.IO.Path.GetExtension(file);
                    // Path.GetExtension includes the dot, so a filter of ".jpg" matches "a.JPG"
                    // while "jpg" matches nothing, and a file with no extension never matches; an
                    // empty BB array adds no files here, unlike a null one.
                    foreach (string filter in BB)
                    {
                        if (string.IsNullOrEmpty(extension))
                        {
                            break;
                        }
                        if (filter.ToLower() == extension.ToLower())
                        {
                            matched = true;
                            break;
                        }
                    }
                    if (matched)
                    {
                        found.Add(file);
                    }
                }
            }
            else
            {
                if (files.Length > 0)
                {
                    found.AddRange(files);
                }
            }
            string[] folders = GSJ.I(I, Z, XEB.IllIllIllIllIl, CB, IUJ.I);
            foreach (string folder in folders)
            {
                if (StopWrite)
                {
                    break;
                }
                if (AB != null)
                {
                    bool excluded = false;
                    foreach (string excludedPath in AB)
                    {
                        // Exclusion is a case-insensitive substring test on the whole path:
                        // excluding "cache" also skips a folder named "Caches" and everything
                        // beneath it.
                        if (folder.ToLower().Contains(excludedPath.ToLower()))
                        {
                            excluded = true;
                            break;
                        }
                    }
                    if (excluded)
                    {
                        continue;
                    }
                }
                // Recursion passes the same filters down, so the exclusion and extension tests
                // apply at every depth.
                string[] subFiles = GSJ.I(I, folder, AB, BB, CB);
                if (subFiles.Length > 0)
                {
                    found.AddRange(subFiles);
                }
            }
            return found.ToArray();
        }
    }
}
