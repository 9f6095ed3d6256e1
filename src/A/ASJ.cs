using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN;

namespace A
{
    [TNK]
    internal static class ASJ
    {
        /// <summary>
        /// Process-wide cancel flag, shared by every caller and device because it is static. The
        /// listing loops, both scans, the recursive collector and the download read it and stop
        /// early, returning what they gathered so far; the two uploads never read it. Nothing here
        /// resets it, so while it is true every later listing stops after its first read with no
        /// entries, until I(device, false) is called.
        /// </summary>
        internal static bool StopWrite = false;

        /// <param name="device"></param>
        /// <param name="cancel"></param>
        [TNK]
        public static void I(OYE device, bool cancel)
        {
            // The device argument is ignored, so cancelling for one device stops work for all of
            // them.
            ASJ.StopWrite = cancel;
        }

        /// <summary>
        /// 查询文件
        /// </summary>
        /// <param name="device"></param>
        /// <param name="directoryPath"></param>
        /// <param name="fileAttrType">过滤属性，只返回通过的文件</param>
        [TNK]
        public static string[] I(OYE device, string directoryPath, QYE fileAttrType, OPC callback = null, string appName = null)
        {
            // A null or empty path falls back to the WTJ.I(488) string, which is also one of the
            // three values treated as the root when paths are built below.
            if (string.IsNullOrEmpty(directoryPath))
            {
                directoryPath = WTJ.I(488);
            }
            List<string> __retList = new List<string>();

            __retList.Clear();

            string __retFile = string.Empty;

            IntPtr __handler = IntPtr.Zero;

            // DYE.I fills __handler from directoryPath. A non-zero status is logged with the path
            // and an empty array is returned; on zero the handle must also be non-zero before any
            // entry is read.
            int __status = DYE.I(device.EB, directoryPath, ref __handler);

            if (__status != 0)
            {
                // 查询文件失败
                VPK.I(HUJ.I(WTJ.I(491), __status.ToString(), WTJ.I(560), directoryPath), UPK.B);
            }
            else if (__status == 0)
            {
                if (__handler != IntPtr.Zero)
                {
                    // Each pass asks DYE.I for the next name through the handle. The loop ends on
                    // a non-zero status or an empty name, so a directory with no entries returns
                    // an empty array.
                    while (DYE.I(device.EB, __handler, ref __retFile) == 0 && !string.IsNullOrEmpty(__retFile))
                    {
                        // Checked after each name is read, so a cancel returns only the paths
                        // collected before it.
                        if (StopWrite)
                        {
                            break;
                        }
                        if (!string.IsNullOrEmpty(__retFile))
                        {
                            // The names WTJ.I(579) and WTJ.I(582) are skipped before any lookup,
                            // so they never reach the result or the callback.
                            if (__retFile != WTJ.I(579))
                            {
                                if (__retFile != WTJ.I(582))
                                {
                                    // Details are looked up by the full joined path; an entry for
                                    // which device.DB returns null is dropped without logging.
                                    GYE __info = device.DB(GUJ.I(directoryPath, WTJ.I(488), __retFile));

                                    if (__info != null)
                                    {
                                        string __newFile;
                                        bool __canAdd = false;

                                        // With QYE.B the filter accepts four UI kinds (B, BB, AB,
                                        // Z); any other fileAttrType accepts only CB and BB. BB
                                        // passes either filter, so such an entry shows up in both
                                        // a QYE.B and a QYE.CB listing of the same directory.
                                        if (fileAttrType == QYE.B)
                                        {
                                            if (__info.UI == QYE.B || __info.UI == QYE.BB || __info.UI == QYE.AB || __info.UI == QYE.Z)
                                            {
                                                __canAdd = true;
                                            }
                                        }
                                        else
                                        {
                                            if (__info.UI == QYE.CB || __info.UI == QYE.BB)
                                            {
                                                __canAdd = true;
                                            }
                                        }

                                        if (__canAdd)
                                        {
                                            // When directoryPath is itself one of the three root
                                            // values, the path is built by AUJ.I from the
                                            // WTJ.I(488) string and the name and does not start
                                            // with directoryPath. For any other directory, GUJ.I
                                            // joins directoryPath, WTJ.I(488) and the name.
                                            if (directoryPath == WTJ.I(579) || directoryPath == WTJ.I(587) || directoryPath == WTJ.I(488))
                                            {
                                                __newFile = AUJ.I(WTJ.I(488), __retFile);
                                            }
                                            else
                                            {
                                                // 加载文件路径
                                                __newFile = GUJ.I(directoryPath, WTJ.I(488), __retFile);
                                            }
                                            // Fires once per accepted entry, before the path is
                                            // added. The QTJ is always tagged NormalRubbish, Z
                                            // takes __info.GAB and appName is passed through
                                            // unchanged; an exception thrown by the callback
                                            // escapes this method.
                                            if (callback != null)
                                            {
                                                QTJ __fi = new QTJ();

                                                __fi.I = System.IO.Path.GetFileName(__newFile);
                                                __fi.AB = __newFile;
                                                __fi.BB = ZALRELIN.Device.RubbishFileType.NormalRubbish;
                                                __fi.Z = __info.GAB;

                                                callback(appName, __fi);
                                            }

                                            __retList.Add(__newFile);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return __retList.ToArray();
        }


        /// <summary>
        /// 查询文件
        /// </summary>
        /// <param name="device"></param>
        /// <param name="directoryPath"></param>
        /// <param name="fileAttrType">过滤属性，只返回通过的文件</param>
        [TNK]
        public static FSJ[] ft(OYE device, string directoryPath, QYE fileAttrType, OPC callback = null, string appName = null)
        {
            if (string.IsNullOrEmpty(directoryPath))
            {
                directoryPath = WTJ.I(488);
            }
            List<FSJ> __retList = new List<FSJ>();

            __retList.Clear();

            string __retFile = string.Empty;

            IntPtr __handler = IntPtr.Zero;

            if (DYE.I(device.EB, directoryPath, ref __handler) == 0)
            {
                if (__handler != IntPtr.Zero)
                {
                    while (DYE.I(device.EB, __handler, ref __retFile) == 0 && !string.IsNullOrEmpty(__retFile))
                    {
                        if (StopWrite)
                        {
                            break;
                        }
                        if (!string.IsNullOrEmpty(__retFile))
                        {
                            if (__retFile != WTJ.I(579))
                            {
                                if (__retFile != WTJ.I(582))
                                {
                                    GYE __info = device.DB(GUJ.I(directoryPath, WTJ.I(488), __retFile));

                                    if (__info != null)
                                    {
                                        string __newFile;
                                        bool __canAdd = false;

                                        if (fileAttrType == QYE.B)
                                        {
                                            if (__info.UI == QYE.B || __info.UI == QYE.BB || __info.UI == QYE.AB || __info.UI == QYE.Z)
                                            {
                                                __canAdd = true;
                                            }
                                        }
                                        else
                                        {
                                            if (__info.UI == QYE.CB || __info.UI == QYE.BB)
                                            {
                                                __canAdd = true;
                                            }
                                        }

                                        if (__canAdd)
                                        {
                                            if (directoryPath == WTJ.I(579) || directoryPath == WTJ.I(587) || directoryPath == WTJ.I(488))
                                            {
                                                __newFile = AUJ.I(WTJ.I(488), __retFile);
                                            }
                                            else
                                            {
                                                // 加载文件路径
                                                __newFile = GUJ.I(directoryPath, WTJ.I(488), __retFile);
                                            }
                                            if (callback != null)
                                            {
                                                QTJ __fi = new QTJ();

                                                __fi.I = System.IO.Path.GetFileName(__newFile);
                                                __fi.AB = __newFile;
                                                __fi.BB = ZALRELIN.Device.RubbishFileType.NormalRubbish;
                                                __fi.Z = __info.GAB;

                                                callback(appName, __fi);
                                            }

                                            // The FSJ wraps the details object; the scans below
                                            // copy its Z, af and ae members into QTJ I, AB and Z.
                                            __retList.Add(new FSJ(__info));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return __retList.ToArray();
        }
        /// <summary>
        /// 显示文件或文件夹
        /// </summary>
        /// <param name="device"></param>
        /// <param name="directoryPath"></param>
        /// <param name="rubbishType"></param>
        /// <returns>文件列表</returns>
        [TNK]
        public static PTJ I(OYE device, string directoryPath, ZALRELIN.Device.RubbishFileType rubbishType, NPC rubbishCallback, OPC fileCallback, string ignoreName = "")
        {
            // Depth-first: every subdirectory is scanned through a recursive call before this
            // directory's own files are added, so deeper files come first in the result.
            PTJ __RI = new PTJ();
            __RI.Clear();

            try
            {
                // The collection from device.DB(directoryPath, QYE.CB) supplies the subdirectory
                // paths to recurse into; rubbishType, both callbacks and ignoreName are passed
                // down unchanged.
                ICollection<string> __dirArray = device.DB(directoryPath, QYE.CB);
                foreach (var __dir in __dirArray)
                {
                    if (StopWrite)
                    {
                        break;
                    }
                    PTJ __retlist = ASJ.I(device, __dir, rubbishType, rubbishCallback, fileCallback, ignoreName);
                    // Only Count and TotalFileSize are merged from a child here. A child that
                    // found nothing, or failed and cleared itself, is skipped.
                    if (__retlist.Count > 0)
                    {
                        __RI.AddRange(__retlist);

                        __RI.TotalFileSize += __retlist.TotalFileSize;
                    }
                }

                // Files come from ft with the QYE.B filter and no callback, so in this method
                // fileCallback is fired only by the loop below, with an empty app name. DUJ.I goes
                // in as appName but is not used when the callback is null.
                FSJ[] __files = ASJ.ft(device, directoryPath, QYE.B, null, DUJ.I);

                foreach (var __file in __files)
                {
                    if (StopWrite)
                    {
                        break;
                    }

                    // ignoreName is matched as a case-insensitive substring of __file.Z: "Log"
                    // skips an entry whose Z is "app.log.old". The empty default skips nothing.
                    if (ignoreName.Length > 0)
                    {
                        if (__file.Z.ToLower().Contains(ignoreName.ToLower()))
                        {
                            continue;
                        }
                    }
                    QTJ __fi = new QTJ();
                    __fi.I = __file.Z;
                    __fi.AB = __file.af;
                    __fi.Z = __file.ae;
                    __fi.BB = rubbishType;

                    __RI.Add(__fi);

                    __RI.TotalFileSize += __file.ae;

                    // Both callbacks run synchronously inside the try, so an exception from either
                    // is caught below and empties this level's whole result.
                    if (rubbishCallback != null)
                    {
                        rubbishCallback(device, __fi);
                    }
                    if (fileCallback != null)
                    {
                        fileCallback(string.Empty, __fi);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any exception at this level is logged and the partial list is cleared, so the
                // parent sees Count 0 and merges nothing from this subtree.
                VPK.I(AUJ.I(WTJ.I(592), e.Message), UPK.B);

                __RI.Clear();
            }
            return __RI;
        }

        /// <summary>
        /// 显示文件或文件夹
        /// </summary>
        /// <param name="device"></param>
        /// <param name="directoryPath"></param>
        /// <param name="ignoreType"></param>
        /// <returns>文件列表</returns>
        [TNK]
        public static PTJ I(OYE device, OSJ app, List<NSJ> ignoreList, string directoryPath, ZALRELIN.Device.AppIgnoreType ignoreType, ZALRELIN.Device.RubbishFileType rubbishType, NPC rubbishCallback, OPC fileCallback, string ignoreName = "")
        {
            PTJ __RI = new PTJ();
            __RI.Clear();
            // The ignore type is decided once per directory. A Default argument asks LSJ.I about
            // this directory using the app's identifier and ignoreList, while any other value
            // passed down from a parent is kept, so once an ancestor resolves to a non-Default
            // type no descendant is checked again.
            ZALRELIN.Device.AppIgnoreType __iType = ZALRELIN.Device.AppIgnoreType.Default;

            if (ignoreType == ZALRELIN.Device.AppIgnoreType.Default)
            {
                __iType = LSJ.I(app.Indentifier, directoryPath, QYE.CB, ignoreList);
            }
            else
            {
                __iType = ignoreType;
            }

            // Unknown ends the scan of this directory and its whole subtree with an empty result.
            if (__iType == ZALRELIN.Device.AppIgnoreType.Unknown)
            {
                return __RI;
            }

            try
            {
                // Subdirectories come from the path lister with QYE.CB, which also fires
                // fileCallback for each accepted subdirectory, tagged NormalRubbish and carrying
                // the app's display name, before anything inside it is scanned.
                string[] __files = ASJ.I(device, directoryPath, QYE.CB, fileCallback, app.DisplayName);

                foreach (var __file in __files)
                {
                    if (StopWrite)
                    {
                        break;
                    }

                    // The resolved __iType is passed down, not the caller's ignoreType, which is
                    // what makes a non-Default decision hold for the whole subtree.
                    PTJ __retlist = ASJ.I(device, app, ignoreList, __file, __iType, rubbishType, rubbishCallback, fileCallback, ignoreName);
                    // All four counters are summed from the child, so the top-level result totals
                    // the whole tree.
                    if (__retlist.Count > 0)
                    {
                        __RI.AddRange(__retlist);
                        __RI.TotalFileSize += __retlist.TotalFileSize;
                        __RI.TotalCounts += __retlist.TotalCounts;
                        __RI.SelectedCount += __retlist.SelectedCount;
                        __RI.SelectedSize += __retlist.SelectedSize;
                    }
                }

                // fileCallback is called once per file in the loop below, not by the listing.
                FSJ[] __files1 = ASJ.ft(device, directoryPath, QYE.B, null, app.DisplayName);

                foreach (var __file in __files1)
                {
                    if (StopWrite)
                    {
                        break;
                    }

                    if (ignoreName.Length > 0)
                    {
                        if (__file.Z.ToLower().Contains(ignoreName.ToLower()))
                        {
                            continue;
                        }
                    }
                    // Every file that passes the ignoreName check is added and counted in
                    // TotalCounts and TotalFileSize, whatever its ignore type; the type only
                    // decides selection.
                    QTJ __fi = new QTJ();
                    __fi.I = __file.Z;
                    __fi.AB = __file.af;
                    __fi.Z = __file.ae;
                    __fi.BB = rubbishType;

                    __RI.Add(__fi);

                    // Under a Default directory each file is tested again by its own path with
                    // QYE.B, so one file can be excluded inside a directory that is not. The
                    // outcome is stored in __fi.CB.
                    ZALRELIN.Device.AppIgnoreType __fileIType = ZALRELIN.Device.AppIgnoreType.Default;
                    if (__iType == ZALRELIN.Device.AppIgnoreType.Default)
                    {
                        __fileIType = LSJ.I(app.Indentifier, __file.af, QYE.B, ignoreList);
                    }
                    else
                    {
                        __fileIType = __iType;
                    }
                    __fi.CB = __fileIType;

                    __RI.TotalFileSize += __file.ae;
                    __RI.TotalCounts += 1;

                    // Only Default files are selected, and only when rubbishCallback is set. For
                    // three files of which two resolve Default, TotalCounts becomes 3 and
                    // SelectedCount 2, or 0 if rubbishCallback is null.
                    if (__fileIType == ZALRELIN.Device.AppIgnoreType.Default)
                    {
                        if (rubbishCallback != null)
                        {
                            rubbishCallback(device, __fi);
                            __RI.SelectedCount += 1;                                // 计算垃圾文件数
                            __RI.SelectedSize += __fi.Z;                            // 计算垃圾文件大小 
                        }
                    }

                    if (fileCallback != null)
                    {
                        fileCallback(app.DisplayName, __fi);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Logged and cleared as in the rubbish scan above, so a failure anywhere at this
                // level removes the whole subtree from the parent's totals.
                VPK.I(AUJ.I(WTJ.I(641), e.Message), UPK.B);
                __RI.Clear();
            }
            return __RI;
        }


        /// <param name="device"></param>
        /// <param name="data"></param>
        /// <param name="deviceFile"></param>
        [TNK]
        public static bool I(OYE device, byte[] data, string deviceFile)
        {
            bool __ret = true;
            long __fhandle = 0;
            int __max_buf = 1024 * 1024 * 20;   // 20M
            // The 20 MiB buffer is obtained before the empty-data check and is reused for every
            // chunk.
            byte[] __buffer = ZTJ.I(__max_buf);

            // Null or empty data is logged and reported as success without calling anything on the
            // device.
            if (data == null || data.Length <= 0)
            {
                VPK.I(WTJ.I(700), UPK.B);
                return true;
            }
            try
            {
                // The status from DYE.Z is overwritten at once. Only the status of the next call,
                // which fills __fhandle with mode IYE.B, decides whether writing starts, and a
                // non-zero value returns false.
                int __i = DYE.Z(device.EB, deviceFile);
                __i = DYE.I(device.EB, deviceFile, IYE.B, 0, ref __fhandle);
                if (__i != 0)
                {
                    return false;
                }
                else
                {
                    // __fsize counts the bytes still to send and __pos marks where the next chunk
                    // starts; each chunk is the smaller of the remainder and 20 MiB. For 45 MiB of
                    // data the chunks are 20 MiB from 0, 20 MiB from 20 MiB, then 5 MiB from 40
                    // MiB, after which __pos equals the length and the loop ends.
                    int __fsize = data.Length;
                    int __asize = __max_buf;
                    int __pos = 0;
                    while (__pos < data.Length)
                    {
                        if (__fsize > __max_buf)
                        {
                            Array.Copy(data, __pos, __buffer, 0, __max_buf);
                            __asize = __buffer.Length;
                        }
                        else
                        {
                            Array.Copy(data, __pos, __buffer, 0, __fsize);
                            __asize = (int)__fsize;
                        }

                        __i = DYE.I(device.EB, __fhandle, __buffer, __asize);
                        // A non-zero write status stops the loop and makes the result false, but
                        // the handle is still passed to DYE.AB below.
                        if (__i != 0)
                        {
                            __ret = false;
                            break;
                        }

                        __pos += __asize;
                        __fsize -= __asize;
                    }

                    // Its status is not checked, so the result reflects only the handle and write
                    // calls.
                    __i = DYE.AB(device.EB, __fhandle);
                }
            }
            catch (Exception e)
            {
                VPK.I(AUJ.I(WTJ.I(767), e.Message), UPK.B);
                __ret = false;
            }
            finally
            {
                // Runs on every path, including the early return of false. The buffer reference is
                // swapped for YTJ.I and a full collection is forced, so the large buffer can be
                // reclaimed right away.
                __buffer = YTJ.I;
                System.GC.Collect();
            }

            return __ret;
        }

        /// <param name="device"></param>
        /// <param name="localFile"></param>
        /// <param name="deviceFile"></param>
        [TNK]
        public static bool I(OYE device, string localFile, string deviceFile)
        {
            bool __ret = true;
            long __fhandle = 0;
            int __i;
            try
            {
                // As in the byte overload, the status from DYE.Z is discarded and only the next
                // call decides.
                __i = DYE.Z(device.EB, deviceFile);

                __i = DYE.I(device.EB, deviceFile, IYE.B, 0, ref __fhandle);
                if (__i != 0)
                {
                    return false;
                }
                else
                {
                    int __max_buf = 1024 * 1024 * 20; // 20M

                    // FileMode.Open throws if localFile does not exist; the exception is caught
                    // below and the method returns false.
                    using (System.IO.FileStream __fs = new System.IO.FileStream(localFile, System.IO.FileMode.Open))
                    {
                        long __fsize = __fs.Length;

                        byte[] __Buffers = ZTJ.I(__max_buf);
                        int __asize = __max_buf;
                        // __fsize tracks the bytes not yet sent and each read is capped at 20 MiB.
                        // A 25 MiB file goes out as one 20 MiB chunk and one 5 MiB chunk, with
                        // __asize set to the requested size each time.
                        while (__fs.Position < __fs.Length)
                        {

                            if (__fsize > __max_buf)
                            {
                                __fs.Read(__Buffers, 0, __max_buf);
                                __asize = __Buffers.Length;
                            }
                            else
                            {
                                int __rsize = __fs.Read(__Buffers, 0, (int)__fsize);
                                __asize = (int)__fsize;
                            }

                            // A failed write stops the loop with false; the handle still goes to
                            // DYE.AB after the stream is closed.
                            __i = DYE.I(device.EB, __fhandle, __Buffers, __asize);
                            if (__i != 0)
                            {
                                __ret = false;
                                break;
                            }

                            System.Int64 __pos = __fs.Seek(__fs.Position, System.IO.SeekOrigin.Begin);
                            __fsize -= __asize;
                        }

                        __Buffers = YTJ.I;
                        __fs.Flush();
                        __fs.Close();

                        __i = DYE.AB(device.EB, __fhandle);
                    }
                }
            }
            catch (Exception e)
            {
                VPK.I(AUJ.I(WTJ.I(767), e.Message), UPK.B);
                __ret = false;
            }
            return __ret;
        }

        /// <param name="device"></param>
        /// <param name="deviceFile"></param>
        /// <param name="localFile"></param>
        [TNK]
        public static bool Z(OYE device, string deviceFile, string localFile)
        {
            // A pending cancel fails the download at once, before the local file is touched.
            if (StopWrite)
            {
                VPK.I(WTJ.I(816), UPK.B);
                return false;
            }

            bool __ret = true;
            long __fhandle = 0;
            try
            {
                __fhandle = 0;
                int __max_buf = 1024 * 1024 * 5;    // 5M

                // Any existing local file is deleted first because the stream below uses
                // FileMode.CreateNew, which throws if the file exists. A failed delete is only
                // logged, so that throw is then caught by the outer handler and the method returns
                // false.
                try
                {
                    if (System.IO.File.Exists(localFile) == true)
                    {
                        System.IO.File.Delete(localFile);
                    }
                }
                catch (System.Exception e)
                {
                    VPK.I(GUJ.I(WTJ.I(855), localFile, e.Message), UPK.B);
                }



                // The handle is filled with mode IYE.Z. A non-zero status is logged with
                // deviceFile and the code, and false is returned before any local file is created.
                int __ret_Val = DYE.I(device.EB, deviceFile, IYE.Z, 0, ref __fhandle);
                if (__ret_Val != 0)
                {
                    VPK.I(HUJ.I(WTJ.I(932), deviceFile, WTJ.I(979), __ret_Val.ToString()), UPK.B);
                    return false;
                }

                System.IO.FileStream __fs = new System.IO.FileStream(localFile, System.IO.FileMode.CreateNew);

                // __len starts at the 5 MiB buffer size and is passed by ref; after each read the
                // loop writes exactly the __len bytes it then holds.
                int __len = __max_buf;
                byte[] __Buffers = ZTJ.I(__max_buf);
                while (true)
                {
                    __ret_Val = DYE.I(device.EB, __fhandle, __Buffers, ref __len);
                    if (__ret_Val != 0)
                    {
                        __ret = false;
                        break;
                    }

                    // A zero-length read ends the download. A read error ends it with false.
                    if (__len == 0)
                    {
                        break;
                    }

                    // Flushed after every chunk, so the file on disk holds each chunk read so far.
                    __fs.Write(__Buffers, 0, __len);
                    __fs.Flush();

                    DYE.BB(device.EB, __fhandle);

                    // Cancelling mid-transfer leaves a partial local file behind and returns false.
                    if (StopWrite)
                    {
                        __ret = false;
                        break;
                    }
                }

                // Reached after a read error, the end of data or a cancel. The status from DYE.AB
                // is ignored and the result stays whatever the loop set.
                __ret_Val = DYE.AB(device.EB, __fhandle);

                __fs.Close();
            }
            catch (Exception e)
            {
                VPK.I(AUJ.I(WTJ.I(1014), e.Message), UPK.B);
                __ret = false;
            }
            return __ret;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="device"></param>
        /// <param name="deviceFile"></param>
        /// <returns></returns>
        [TNK]
        public static bool I(OYE device, string deviceFile, string[] ignoreFiles = null)
        {
            // __ret is never changed, so every path returns true; the outcome of each individual
            // delete is not reported.
            bool __ret = true;

            // 1、获取目录下的所有文件，含目录内的文件

            if (ASJ.I(device, deviceFile, null, null, FUJ.I).Length <= 0)
            {
                // Reached when the recursive collector, given FUJ.I as its callback, returns no
                // paths for deviceFile. The ignore test compares full paths exactly, ignoring
                // case: "/A/B.txt" in ignoreFiles protects "/a/b.TXT" but not "/a/b.txt.bak".
                bool todelete = true; // 可以删除
                if (ignoreFiles != null && ignoreFiles.Length > 0)
                {
                    foreach (var ignore in ignoreFiles)
                    {
                        if (ignore.ToLower() == deviceFile.ToLower())
                        {
                            todelete = false; //不能删除
                            break;
                        }
                    }
                }

                if (todelete)
                {
                    // Only an entry for which the collector found nothing is removed here, with
                    // true as the second argument.
                    device.DB(deviceFile, true);
                }

                return __ret;
            }

            // 2、枚举每个文件删除，如果是目录用递归
            ICollection<string> __subfiles = device.DB(deviceFile);
            // Otherwise each element of device.DB(deviceFile) is handed back to this same
            // overload, so the tree is walked down to entries that yield no paths.
            if (__subfiles.Count > 0)
            {
                foreach (var __sf in __subfiles)
                {
                    ASJ.I(device, __sf, ignoreFiles);
                }
            }

            return __ret;
        }


        /// <param name="device"></param>
        /// <param name="deviceFilePath"></param>
        /// <param name="isRemoveDir"></param>
        [TNK]
        public static bool I(OYE device, string deviceFilePath, bool isRemoveDir = false)
        {
            // Without isRemoveDir the method returns true at once when device.GB reports false for
            // the path, and does nothing else.
            if (isRemoveDir == false)
            {
                if (!device.GB(deviceFilePath))
                {
                    return true;
                }
            }

            bool __ret = true;
            // The loop over device.EB(deviceFilePath) stops at the first element for which
            // device.DB returns false. __ret only controls that stop and is not returned.
            ICollection<string> __subdirs = device.EB(deviceFilePath);

            if (__subdirs.Count > 0)
            {
                foreach (var __sd in __subdirs)
                {
                    __ret = device.DB(__sd);

                    if (!__ret)
                    {
                        break;
                    }
                }
            }

            ICollection<string> __files = device.DB(deviceFilePath);
            if (__files.Count > 0)
            {

                foreach (var __f in __files)
                {
                    // Each element gets device.DB(element, isRemoveDir) and the results are
                    // ignored, so one failing element does not stop the rest.
                    bool __fret = device.DB(__f, isRemoveDir);
                }
            }

            // The return value comes from this final device.DB call alone, made after both loops.
            return device.DB(deviceFilePath);
        }

        /// <summary>
        /// 查看文件或目录属性
        /// </summary>
        /// <param name="device"></param>
        /// <param name="sourceDir">源目录</param>
        [TNK]
        public static string[] I(OYE device, string sourceDir, string[] ignoreNames = null, string[] extensions = null, OPC callback = null)
        {
            List<string> __retlist = new List<string>();
            __retlist.Clear();

            // Step one takes this directory's QYE.B entries, with the callback fired for each one
            // and DUJ.I as the app name.
            string[] __paths = ASJ.I(device, sourceDir, QYE.B, callback, DUJ.I);

            // Extensions are compared with Path.GetExtension, which keeps the leading dot, so
            // ".jpg" matches "a.JPG" while "jpg" matches nothing. A path with no extension is
            // never kept, and an empty extensions array keeps nothing at all.
            if (extensions != null)
            {
                foreach (var __a in __paths)
                {
                    if (StopWrite)
                    {
                        break;
                    }

                    bool __IsExt = false;
                    string __extension = System.IO.Path.GetExtension(__a);
                    foreach (var ext in extensions)
                    {
                        if (string.IsNullOrEmpty(__extension))
                        {
                            break;
                        }
                        if (ext.ToLower() == __extension.ToLower())
                        {
                            __IsExt = true;
                            break;
                        }
                    }

                    if (__IsExt)
                    {
                        __retlist.Add(__a);
                    }
                }
            }
            else if (__paths.Length > 0)
            {
                // When extensions is null, every entry is kept.
                __retlist.AddRange(__paths);
            }

            // Step two lists the QYE.CB entries, firing the callback again for each, and descends
            // into them. An entry of UI kind BB passes both filters, so it is returned as a path
            // and also descended into.
            string[] __retFiles = ASJ.I(device, sourceDir, QYE.CB, callback, DUJ.I);
            foreach (var __r in __retFiles)
            {
                #region 过滤文件
                if (StopWrite)
                {
                    break;
                }

                // A subdirectory is skipped when its full path contains any ignoreNames element,
                // ignoring case; "cache" skips "/Library/Caches/x" along with everything beneath
                // it.
                if (ignoreNames != null)
                {
                    bool __isIg = false;
                    foreach (var __att in ignoreNames)
                    {
                        if (__r.ToLower().Contains(__att.ToLower()))
                        {
                            __isIg = true;
                            break;
                        }
                    }
                    if (__isIg)
                    {
                        continue;
                    }
                }

                #endregion

                // ignoreNames, extensions and callback pass down unchanged. The result holds only
                // QYE.B-filtered paths, with a directory's own entries ahead of those of its
                // subdirectories.
                string[] __files = ASJ.I(device, __r, ignoreNames, extensions, callback);

                if (__files.Length > 0)  // Documents有空目录根目录无数据时AB为空，但有空目录，要删除掉
                {
                    __retlist.AddRange(__files);
                }
            }
            return __retlist.ToArray();
        }
    }
}
