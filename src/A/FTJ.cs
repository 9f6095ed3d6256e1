using System;
using ZALRELIN.Device;
using System.Diagnostics;
using System.Threading;
namespace A
{
    /// <summary>
    /// 清理和恢复的控制类
    /// </summary>
    internal class FTJ : HTJ
    {
        #region 变量
        /// <summary>
        ///  垃圾文件的缓存
        /// </summary>
        LTJ _caches;
        /// <summary>
        /// 文件类型
        /// </summary>
        RubbishFileType _fileType;
        /// <summary>
        /// 设备连接管理器
        /// </summary>
        XYE _device;
        /// <summary>
        /// 垃圾文件操作类
        /// </summary>
        NPC _rubbishFilesCleaner;
        /// <summary>
        /// 应用垃圾文件控制类
        /// </summary>
        LSJ _appEx;
        /// <summary>
        /// 下载临时文件控制类
        /// </summary>
        RSJ _downloadCacheEx;
        /// <summary>
        /// iTunes同步文件控制类
        /// </summary>
        CTJ _syncEx;
        /// <summary>
        /// 日志文件控制类
        /// </summary>
        DTJ _logFileEx;
        /// <summary>
        /// 照片视频缓存控制类
        /// </summary>
        ETJ _photoVideoEx;
        /// <summary>
        /// 扫描未完成标识
        /// </summary>
        bool _flagScanUnCompleted = false;
        /// <summary>
        /// 恢复还是清理 
        /// </summary>
        bool _flagClean = true;
        /// <summary>
        /// 文件类型
        /// </summary>
        OPC _functionType;
        #endregion

        /// <summary>
        /// 扫描类的构造函数
        /// </summary>
        /// <param name="caches">垃圾文件的缓存</param>
        /// <param name="fileType">文件类型</param>
        /// <param name="device">连接设备进程</param>
        /// <param name="handler">进度回调函数</param>
        /// <param name="cleanOrRestore">指定恢复或者清理</param>
        public FTJ(LTJ caches, RubbishFileType fileType, XYE device, OPC functionType, NPC rubbishFilesCleaner, SyncCompletedHandler handler, bool cleanOrRestore, Object stateInfo)
            : base(handler, stateInfo)
        {
            // Keeps references to the caller's cache and cleaner. Both category work methods read
            // and replace lists inside _caches, and LTJ.Dispose nulls those lists, so the cache
            // passed here must not be disposed while the job runs. cleanOrRestore true selects the
            // clean path in I; LTJ.Clean passes true and LTJ.Restore passes false.
            _caches = caches;
            _fileType = fileType;
            _device = device;
            _functionType = functionType;
            _rubbishFilesCleaner = rubbishFilesCleaner;
            _flagClean = cleanOrRestore;
        }

        /// <summary>
        /// 清理
        /// </summary>
        /// <param name="o">传入的参数</param>
        /// <returns>是否成功</returns>
        protected override bool I(Object o)
        {
            try
            {
                // On the clean path the parameterless ThreadScanFunc refills the category list and
                // reports no success of its own. The result here therefore depends only on whether
                // it threw and on _flagScanUnCompleted.
                if (_flagClean)
                {
                    // Marked running before the work starts, so GetScanState on the cache reports
                    // the category as busy for the whole call.
                    _caches.SetScanState(_fileType, ZGK.SCAN_RUNNING);
                    ThreadScanFunc();
                    // _flagScanUnCompleted is set only by the pool-thread watcher from AB. Once
                    // that watcher has started, this path reports SyncError even though the list
                    // was refilled.
                    workSR = _flagScanUnCompleted ? IHK.SyncError : IHK.SyncSuccessCompleted;

                    if (_caches != null)
                    {
                        // SCAN_SUCCESS is written whenever ThreadScanFunc returned without
                        // throwing, including when workSR was just set to SyncError.
                        _caches.SetScanState(_fileType, ZGK.SCAN_SUCCESS);
                    }
                }
                else
                {
                    // On the restore path, flag starts false, so a branch that throws leaves
                    // nothing that looks like success. The cache's scan state is not touched on
                    // this path.
                    bool flag = false;
                    ThreadScanFunc(ref flag);
                    workSR = !flag ? IHK.SyncFailed : IHK.SyncSuccessCompleted;

                    // Checked after the flag, so a started watcher takes precedence: SyncError
                    // replaces both SyncFailed and SyncSuccessCompleted.
                    if (_flagScanUnCompleted)
                    {
                        workSR = IHK.SyncError;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any throw from either path lands here and becomes SyncFailed. That includes the
                // ArgumentException for a category with no branch, such as ITunesRadio or None.
                Trace.WriteLine("清理或者恢复应用垃圾文件异常" + ex.Message);
                Trace.WriteLine(ex.StackTrace);
                workSR = IHK.SyncFailed;

                // Only the clean path sets scan state, so only it is marked SCAN_FAIL; a failed
                // restore leaves the state as it was.
                if (_flagClean && _caches != null)
                {
                    _caches.SetScanState(_fileType, ZGK.SCAN_FAIL);
                }
            }
            Trace.Flush();
            ZE(workSR == IHK.SyncSuccessCompleted);
            return workSR == IHK.SyncSuccessCompleted;
        }

        /// <summary>
        /// 清理前执行扫描
        /// </summary>
        public override void AB()
        {
            try
            {
                // The watcher runs on a thread-pool thread alongside base.AB(), and
                // ThreadScanFunc(object) ignores the null state it receives. Exceptions it throws
                // happen on that thread, so this try does not catch them.
                bool re = ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadScanFunc));
                base.AB();
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("清理前执行扫描异常" + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            Trace.Flush();
        }

        #region 守候线程方法
        /// <summary>
        /// Waits between 500 ms and 5 s in 500 ms steps. The argument is the field itself, so
        /// assigning the field during the wait ends it early.
        /// </summary>
        private void JudgeSleep<T>(ref T o) where T : class
        {
            ///每次睡眠500毫秒，最多10次
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(500);
                if (o != null)
                {
                    break;
                }
            }
        }
        #endregion

        /// <summary>
        /// 清理或者恢复垃圾文件
        /// </summary>
        /// <param name="flag">是否成功</param>
        private void ThreadScanFunc(ref bool flag)
        {
            // Each branch builds a fresh controller on the device, stores it in the category field
            // and passes it the cached list. The list is emptied only when the controller call
            // returns true, so a failed restore keeps its entries in the cache.
            switch (_fileType)
            {
                case RubbishFileType.AppRubbish:
                    _appEx = new LSJ(_device);
                    Trace.WriteLine("清理或者恢复应该垃圾文件，生成图片垃圾文件控制类");
                    if (_appEx.I(_caches.appList, this, _rubbishFilesCleaner, _functionType))
                    {
                        flag = true;
                        _caches.appList.Clear();
                    }
                    else
                    {
                        flag = false;
                    }
                    Trace.WriteLine("清理或者恢复应该垃圾文件，结束图片垃圾文件控制类");
                    break;
                case RubbishFileType.DownloadTemp:
                    _downloadCacheEx = new RSJ(_device);
                    Trace.WriteLine("清理或者恢复应该垃圾文件，生成音乐垃圾文件控制类");
                    // Same outcome as the other branches, written as a direct assignment of the
                    // call result.
                    flag = _downloadCacheEx.I(_caches.downloadTempList, this, _rubbishFilesCleaner, _functionType);
                    Trace.WriteLine("清理或者恢复应该垃圾文件，结束音乐垃圾文件控制类");
                    if (flag) { _caches.downloadTempList.Clear(); }
                    break;
                case RubbishFileType.ITunesSync:
                    _syncEx = new CTJ(_device);
                    Trace.WriteLine("清理或者恢复应该垃圾文件，生成邮件垃圾文件控制类");
                    if (_syncEx.I(_caches.iTunesSyncList, this, _rubbishFilesCleaner, _functionType))
                    {
                        flag = true;
                        _caches.iTunesSyncList.Clear();
                    }
                    else
                    {
                        flag = false;
                    }
                    Trace.WriteLine("清理或者恢复应该垃圾文件，结束邮件垃圾文件控制类");
                    break;
                case RubbishFileType.LogFile:
                    _logFileEx = new DTJ(_device);
                    Trace.WriteLine("清理或者恢复应该垃圾文件，生成短信垃圾文件控制类");
                    if (_logFileEx.I(_caches.logFileList, this, _rubbishFilesCleaner, _functionType))
                    {
                        flag = true;
                        _caches.logFileList.Clear();
                    }
                    else
                    {
                        flag = false;
                    }
                    Trace.WriteLine("清理或者恢复应该垃圾文件，结束短信垃圾文件控制类");
                    break;
                case RubbishFileType.PhotoVideo:
                    _photoVideoEx = new ETJ(_device);
                    Trace.WriteLine("清理或者恢复应该垃圾文件，生成应用垃圾文件控制类");
                    if (_photoVideoEx.I(_caches.photoVideoList, this, _rubbishFilesCleaner, _functionType))
                    {
                        flag = true;
                        _caches.photoVideoList.Clear();
                    }
                    else
                    {
                        flag = false;
                    }
                    Trace.WriteLine("清理或者恢复应该垃圾文件，结束应用垃圾文件控制类");
                    break;
                default:
                    throw (new ArgumentException("SpaceCleanUp.FtjThreadScan.ThreadCleanFunc " + "Invalid argument deviceIndex:" + _fileType));
            }
            Trace.Flush();
        }

        /// <summary>
        /// 清理或者恢复之前进行扫描
        /// </summary>
        private void ThreadScanFunc()
        {
            // Each branch empties the old list before replacing the reference. Any other holder of
            // the old list object, such as one obtained earlier through AppJunkList or
            // FindRubbishFilesCache, then sees it empty rather than holding stale entries.
            switch (_fileType)
            {
                case RubbishFileType.AppRubbish:
                    _caches.appList.Clear();
                    _appEx = new LSJ(_device);
                    Trace.WriteLine("清理或者恢复之前进行扫描，生成图片垃圾文件控制类");
                    // After this, AppJunkList on the cache returns the newly returned list, not
                    // the object cleared above.
                    _caches.appList = _appEx.I(this, _rubbishFilesCleaner, _functionType);
                    Trace.WriteLine("清理或者恢复之前进行扫描，结束图片垃圾文件控制类");
                    break;
                case RubbishFileType.DownloadTemp:
                    _caches.downloadTempList.Clear();
                    _downloadCacheEx = new RSJ(_device);
                    Trace.WriteLine("清理或者恢复之前进行扫描，生成音乐垃圾文件控制类");
                    _caches.downloadTempList = _downloadCacheEx.I(this, _rubbishFilesCleaner, _functionType);
                    Trace.WriteLine("清理或者恢复之前进行扫描，结束音乐垃圾文件控制类");
                    break;
                case RubbishFileType.ITunesSync:
                    _caches.iTunesSyncList.Clear();
                    _syncEx = new CTJ(_device);
                    Trace.WriteLine("清理或者恢复之前进行扫描，生成邮件垃圾文件控制类");
                    _caches.iTunesSyncList = _syncEx.I(this, _rubbishFilesCleaner, _functionType);
                    Trace.WriteLine("清理或者恢复之前进行扫描，结束邮件垃圾文件控制类");
                    break;
                case RubbishFileType.LogFile:
                    _caches.logFileList.Clear();
                    _logFileEx = new DTJ(_device);
                    Trace.WriteLine("清理或者恢复之前进行扫描，生成短信垃圾文件控制类");
                    _caches.logFileList = _logFileEx.I(this, _rubbishFilesCleaner, _functionType);
                    Trace.WriteLine("清理或者恢复之前进行扫描，结束短信垃圾文件控制类");
                    break;
                case RubbishFileType.PhotoVideo:
                    _caches.photoVideoList.Clear();
                    _photoVideoEx = new ETJ(_device);
                    Trace.WriteLine("清理或者恢复之前进行扫描，生成应用垃圾文件控制类");
                    _caches.photoVideoList = _photoVideoEx.I(this, _rubbishFilesCleaner, _functionType);
                    Trace.WriteLine("清理或者恢复之前进行扫描，结束应用垃圾文件控制类");
                    break;
                default:
                    throw (new ArgumentException("SpaceCleanUp.FtjThreadScan.ThreadScanFunc " + "Invalid argument deviceIndex:" + _fileType));
            }
            Trace.Flush();
        }

        /// <summary>
        /// 每个扫描线程的工作方法
        /// </summary>
        /// <param name="o">传入参数</param>
        private void ThreadScanFunc(Object o)
        {
            _flagScanUnCompleted = true;
            switch (_fileType)
            {
                case RubbishFileType.AppRubbish:
                    Trace.WriteLine("启动垃圾图片" + (_flagClean ? "清理" : "恢复") + "的扫描线程");
                    // If the controller field is still null after the wait, there is nothing to stop.
                    JudgeSleep(ref _appEx);
                    _appEx?.I();
                    break;
                case RubbishFileType.DownloadTemp:
                    Trace.WriteLine("启动垃圾音乐" + (_flagClean ? "清理" : "恢复") + "的扫描线程");
                    JudgeSleep(ref _downloadCacheEx);
                    _downloadCacheEx?.I();
                    break;
                case RubbishFileType.ITunesSync:
                    Trace.WriteLine("启动垃圾邮件" + (_flagClean ? "清理" : "恢复") + "的扫描线程");
                    JudgeSleep(ref _syncEx);
                    _syncEx?.I();
                    break;
                case RubbishFileType.LogFile:
                    Trace.WriteLine("启动垃圾短信" + (_flagClean ? "清理" : "恢复") + "的扫描线程");
                    JudgeSleep(ref _logFileEx);
                    _logFileEx?.I();
                    break;
                case RubbishFileType.PhotoVideo:
                    Trace.WriteLine("启动垃圾应用" + (_flagClean ? "清理" : "恢复") + "的扫描线程");
                    JudgeSleep(ref _photoVideoEx);
                    _photoVideoEx?.I();
                    break;
                default:
                    // An unhandled category throws here on the pool thread, where no try in this
                    // file catches it.
                    throw (new ArgumentException("SpaceCleanUp.FtjThreadScan.ThreadCleanFunc " + "Invalid argument deviceIndex:" + _fileType));
            }
        }
    }

    /// <summary>
    /// 扫描类
    /// </summary>
    internal class HTJ : ITK, ISEProgress
    {

        /// <summary>
        /// Only forwards the completion handler and its user object to ITK; apart from _pos, HTJ
        /// keeps no state of its own.
        /// </summary>
        public HTJ(SyncCompletedHandler handle, object userObj)
            : base(handle, userObj)
        {
        }
        int _pos;
        /// <summary>
        /// _pos is stored before forwarding, so Position reads back the last value passed here.
        /// </summary>
        public void SetPosition(int pos)
        {
            _pos = pos;
            base.JC(pos);
        }
        /// <summary>
        /// 系统进度和实际进度的差值
        /// </summary>
        public int progress
        {
            get { return base.RC; }
            set { base.RC = value; }
        }
        public string devicePath
        {
            get { return base.CB; }
            set { base.CB = value; }
        }
        /// <summary>
        ///  同步的状态
        /// </summary>
        public IHK workSR
        {
            // FTJ.I writes its outcome through this property and reads it back to decide its
            // return value.
            get { return base.SC; }
            set { base.SC = value; }
        }
        public int Position
        {
            get { return _pos; }
            private set { _pos = value; }
        }
    }
}
