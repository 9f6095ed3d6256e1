/*
 * Starts asynchronous device tasks and returns each as an AGK. Each entry method builds an IAF,
 * ZAF or QZE from the context, paths, completion handler and tag, calls IB() on it and returns it
 * without waiting. One backup overload also starts a background thread running AppFileCollector,
 * which polls the local save directory once a second for files named after the requested ids and
 * copies each one it finds. It can parse one of those files with ITJ to learn more names to wait
 * for, and it calls AB() on the task when done. A separate check reads and parses one file under a
 * given path and looks for a marker value in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ZALRELIN;

namespace A
{
    /// <summary>
    /// 异步任务处理工具
    /// </summary>
    internal static class YRJ
    {
        #region/public static AGK I(XYE context, string saveDir, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        /// <summary>
        /// 备份app，返回BackupAppTask
        /// </summary>
        /// <param name="context"></param>
        /// <param name="saveDir"></param>
        /// <param name="syncCompletedHandler"></param>
        /// <returns></returns>
        public static AGK I(XYE context, string saveDir, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        {
            // IB() is called before returning, so the task is already started when the caller
            // receives it; IB()'s result is discarded.
            IAF task = new IAF(context, saveDir, default(SZE), syncCompletedHandler, tag);
            task.IB();
            return task;
        }
        #endregion

        #region/public static AGK I(XYE context, int platformType, string saveDir, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag, string[] bundleIds, WhenBackupFiles beforeSaveHandler, bool completeTask = true, bool parseDatabase = true)

        public static AGK I(XYE context, int platformType, string saveDir, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag,
            string[] bundleIds, WhenBackupFiles beforeSaveHandler, bool completeTask = true, bool parseDatabase = true)
        {
            // The backup task is created and started by the overload above before the collector
            // exists.
            AGK task = I(context, saveDir, syncCompletedHandler, tag);

            // The collector runs only when bundleIds is non-empty and context.I is non-empty;
            // otherwise the task is returned with no collector and nothing here calls AB() on it.
            string subDir = context.I;
            if (bundleIds != null && bundleIds.Length > 0)
            {
                if (!string.IsNullOrEmpty(subDir))
                {
                    // Files are searched for and copied inside saveDir combined with context.I,
                    // not inside saveDir itself.
                    string targetDir = Path.Combine(saveDir, subDir);
                    AppFileCollector collector = new AppFileCollector(task, platformType, targetDir, bundleIds, beforeSaveHandler, completeTask, parseDatabase);
                    // A background thread does not keep the process alive. It ends on its own once
                    // every name is found or the task reports RB or IsCompleted.
                    Thread worker = new Thread(collector.Run);
                    worker.IsBackground = true;
                    worker.Start();
                }
            }
            return task;
        }
        #endregion

        #region/public static AGK I(XYE context, string fromPath, string toPath, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)

        /// <summary>
        /// 保存文件或文件夹
        /// </summary>
        /// <param name="fromPath"></param>
        /// <param name="toPath"></param>
        /// <returns></returns>
        public static AGK I(XYE context, string fromPath, string toPath, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        {
            // The task is returned whether or not IB() reports that it started.
            ZAF task = new ZAF(context, new FNK(fromPath), toPath, (TZE)31, syncCompletedHandler, tag);
            bool started = task.IB();
            return task;
        }
        #endregion

        #region/public static AGK Z(XYE context, string fromPath, string toPath, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)

        /// <summary>
        /// 添加文件或文件夹
        /// </summary>
        /// <param name="fromPath"></param>
        /// <param name="toPath"></param>
        /// <returns></returns>
        public static AGK Z(XYE context, string fromPath, string toPath, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        {
            QZE task = new QZE(context, fromPath, toPath, syncCompletedHandler, tag);
            bool started = task.IB();
            return task;
        }
        #endregion

        #region/public static AGK Z(XYE context, string fromPath, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)

        /// <summary>
        /// 删除图片或其他文件
        /// </summary>
        /// <param name="fromPath"></param>
        /// <returns></returns>
        public static AGK Z(XYE context, string fromPath, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        {
            // Built with fromPath and an empty toPath; the AB overload below builds the same class
            // the other way round, with only toPath set.
            QZE task = new QZE(context, fromPath, string.Empty, syncCompletedHandler, tag);
            task.IB();
            return task;
        }
        #endregion

        #region/public static AGK AB(XYE context, string toPath, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)

        /// <summary>
        /// 删除图片或其他文件
        /// </summary>
        /// <param name="toPath"></param>
        /// <returns></returns>
        public static AGK AB(XYE context, string toPath, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        {
            QZE task = new QZE(context, string.Empty, toPath, syncCompletedHandler, tag);
            bool started = task.IB();
            return task;
        }
        #endregion

        #region/public static AGK AB(XYE context, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)

        /// <summary>
        /// 保存照片 
        /// </summary>
        /// <returns></returns>
        public static AGK AB(XYE context, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        {
            // Delegates to the three-argument Z overload above, with WTJ.I(1) as fromPath.
            AGK task = YRJ.Z(context, WTJ.I(1), syncCompletedHandler, tag);
            return task;
        }
        #endregion

        #region/public static bool I(string path)

        /// <summary>
        /// 检测是否越狱
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool I(string path)
        {
            bool isJailBroken = false;
            try
            {
                // When the file at path combined with WTJ.I(40) is missing, the method logs this
                // and returns false.
                string plistPath = Path.Combine(path, WTJ.I(40));

                if (!File.Exists(plistPath))
                {
                    VPK.I(WTJ.I(69), UPK.B);
                    return isJailBroken;
                }

                Dictionary<string, object> plist = null;
                byte[] data = null;

                using (FileStream stream = new FileStream(plistPath, FileMode.Open, FileAccess.Read))
                {
                    // Because of checked, a stream longer than int.MaxValue throws
                    // OverflowException, which is caught below and yields false.
                    data = new byte[checked((int)stream.Length)];
                    stream.Read(data, 0, (int)stream.Length);
                    stream.Close();
                    plist = IDF.Z(data);
                }

                if (plist != null)
                {
                    // The indexer throws KeyNotFoundException when WTJ.I(124) is absent; like any
                    // read or parse failure, this is logged and the result is false. The match is
                    // a substring test on the lower-cased value.
                    string value = plist[WTJ.I(124)].ToString();
                    if (value.ToLower().Contains(WTJ.I(147)))
                    {
                        isJailBroken = true;
                    }
                }
            }
            catch (Exception ex)
            {
                VPK.I(AUJ.I(WTJ.I(156), ex.Message), UPK.B);

                isJailBroken = false;
            }
            return isJailBroken;
        }
        #endregion

        #region/private class AppFileCollector
        /// <summary>
        /// Polls a local directory for files named by the queued ids, copies each file it finds
        /// into the directory's top level, and completes the owning task. Its fields are set in the
        /// constructor and then read and updated only by Run on the worker thread.
        /// </summary>
        private class AppFileCollector
        {
            private bool m_parseDatabase = true;
            private WhenBackupFiles m_beforeSaveHandler;
            private AGK m_task = null;
            private bool m_completeTask = true;
            private string m_saveDir = string.Empty;
            private List<string> m_bundleIds = new List<string>();
            /// <summary>
            /// Overwritten by the constructor and passed only to ITJ.I.
            /// </summary>
            private int m_platformType = 7;

            /// <summary>
            /// 提取iPhone/Android文件并返回结果
            /// </summary>
            /// <param name="task">任务</param>
            /// <param name="platformType">平台类型</param>
            /// <param name="saveDir">保存目录</param>
            /// <param name="bundleIds">BundleId</param>
            /// <param name="beforeSaveHandler">接受进度</param>
            public AppFileCollector(AGK task, int platformType, string saveDir, string[] bundleIds, WhenBackupFiles beforeSaveHandler, bool completeTask, bool parseDatabase)
            {
                m_task = task;
                m_platformType = platformType;
                m_beforeSaveHandler = beforeSaveHandler;
                m_completeTask = completeTask;
                this.m_parseDatabase = parseDatabase;

                m_saveDir = saveDir;

                // The ids are copied into a list that Run drains as files are found. A null or
                // empty array leaves the list empty, and Run then only creates the directory and
                // completes the task.
                m_bundleIds.Clear();

                if (bundleIds != null)
                {
                    if (bundleIds.Length > 0)
                    {
                        m_bundleIds.AddRange(bundleIds);
                    }
                }
            }
            /// <summary>
            /// 抓取扫描工具
            /// </summary>
            public void Run()
            {
                // The directory is created first so the searches below do not fail on a missing
                // folder.
                if (!Directory.Exists(m_saveDir))
                {
                    DirectoryInfo __DI = Directory.CreateDirectory(m_saveDir);
                }

                if (!string.IsNullOrEmpty(m_saveDir) && Directory.Exists(m_saveDir))
                {
                    if (m_bundleIds.Count > 0)
                    {
                        string __dir = m_saveDir;
                        List<string> __retFiles = new List<string>();

                        __retFiles.Clear();

                        int __FileCounts = m_bundleIds.Count;

                        string[] __bundelids = m_bundleIds.ToArray();

                        try
                        {
                            // Each pass searches for every id still pending and then waits a
                            // second; an id is removed once its file is found. An id whose file
                            // never appears keeps the loop polling until m_task.RB or IsCompleted
                            // turns true.
                            while (m_bundleIds.Count > 0)
                            {
                                if (m_task == null || m_task.RB || m_task.IsCompleted)
                                {
                                    break;
                                }

                                // A snapshot is iterated because matched ids are removed from
                                // m_bundleIds inside the loop.
                                __bundelids = m_bundleIds.ToArray();

                                foreach (var __id in __bundelids)
                                {
                                    if (m_task == null || m_task.RB || m_task.IsCompleted)
                                    {
                                        break;
                                    }

                                    // The id is used as a file-name search pattern across all
                                    // subdirectories. Only the first match is copied, logged and
                                    // passed to the handler.
                                    string[] __files = Directory.GetFiles(__dir, __id, SearchOption.AllDirectories);

                                    if (__files != null)
                                    {
                                        if (__files.Length > 0)
                                        {
                                            int __ret;
                                            __ret = this.CopyToSaveDir(__files[0]);

                                            VPK.I(AUJ.I(WTJ.I(213), __files[0]), UPK.B);

                                            if (m_beforeSaveHandler != null)
                                            {
                                                m_beforeSaveHandler(__files[0]);
                                            }

                                            // At most one file is parsed: the first matched path
                                            // whose lower-cased form contains WTJ.I(250) goes to
                                            // ITJ.I with the platform type, its result replaces
                                            // __retFiles, and the flag is cleared so later matches
                                            // are not parsed.
                                            if (m_parseDatabase)
                                            {
                                                if (__files[0].ToLower().Contains(WTJ.I(250)))
                                                {
                                                    // 存储HS下的数据库文件
                                                    ITJ __hs = new ITJ();
                                                    __retFiles = __hs.I(m_platformType, @"" + __files[0]);
                                                    m_parseDatabase = false;
                                                }
                                            }

                                            if (m_bundleIds.Contains(__id))
                                            {
                                                bool __bRet = m_bundleIds.Remove(__id);
                                            }
                                        }
                                    }
                                }

                                Thread.Sleep(1000);
                            }

                            // Second phase, run only if parsing produced names: the same poll,
                            // copy and remove cycle over those names, with the handler's return
                            // value ignored.
                            if (__retFiles.Count > 0)
                            {
                                __bundelids = __retFiles.ToArray();

                                while (__retFiles.Count > 0)
                                {
                                    if (m_task == null || m_task.RB || m_task.IsCompleted)
                                    {
                                        break;
                                    }

                                    __bundelids = __retFiles.ToArray();

                                    foreach (var __id in __bundelids)
                                    {
                                        if (m_task == null || m_task.RB || m_task.IsCompleted)
                                        {
                                            break;
                                        }

                                        string[] __files = Directory.GetFiles(__dir, __id, SearchOption.AllDirectories);

                                        if (__files != null)
                                        {
                                            if (__files.Length > 0)
                                            {
                                                int __ret;
                                                __ret = this.CopyToSaveDir(__files[0]);

                                                VPK.I(AUJ.I(WTJ.I(331), __files[0]), UPK.B);

                                                if (m_beforeSaveHandler != null)
                                                {
                                                    int __progressret = m_beforeSaveHandler(__files[0]);
                                                }

                                                if (__retFiles.Contains(__id))
                                                {
                                                    bool __bRet = __retFiles.Remove(__id);
                                                }
                                            }
                                        }
                                    }

                                    Thread.Sleep(1000);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception from either phase ends both loops; it is logged and the
                            // task is still completed below.
                            VPK.I(AUJ.I(WTJ.I(390), e.Message), UPK.B);
                        }
                    }
                }

                // With completeTask false the task is left for the caller to finish.
                if (m_completeTask)
                {
                    if (m_task != null)
                    {
                        m_task.AB();
                    }
                }
            }

            /// <summary>
            /// Always returns 0; failures are only logged.
            /// </summary>
            private int CopyToSaveDir(string filePath)
            {
                try
                {
                    if (!string.IsNullOrEmpty(m_saveDir))
                    {
                        if (Directory.Exists(m_saveDir))
                        {
                            string __filename = System.IO.Path.GetFileName(filePath);

                            string __retstring = Path.Combine(m_saveDir, __filename);

                            // A file already at its destination is not copied onto itself, and the
                            // comparison ignores case. Otherwise File.Copy overwrites any file of
                            // the same name, so of two matches with equal names the later copy is
                            // kept.
                            if (__retstring.ToLower() != filePath.ToLower())
                            {
                                File.Copy(filePath, __retstring, true);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    VPK.I(AUJ.I(WTJ.I(439), e.Message), UPK.B);
                }
                return 0;
            }
        }
        #endregion
    }
}
