using System;
using System.Collections.Generic;
using Utilities;
using ZALRELIN.Device;
namespace A
{
    /// <summary>
    /// 清理和恢复的缓存类
    /// 负责应用垃圾、下载临时文件、iTunes电台和同步文件、日志、照片视频缓存
    /// </summary>
    internal class LTJ : PPC, IDisposable
    {
        /// <summary>
        /// 手机连接管理
        /// </summary>
        NYF _device;

        ///手机文件保存
        internal MTJ appList;
        internal PTJ downloadTempList;
        internal PTJ iTunesSyncList;
        internal PTJ logFileList;
        internal PTJ photoVideoList;
        /// <summary>
        /// iTunes radio entries are cached and cleared by Dispose, but FTJ has no branch that scans,
        /// cleans or restores them.
        /// </summary>
        internal PTJ iTunesRadioList;

        /// <summary>
        /// 各类垃圾文件的扫描状态
        /// </summary>
        private Dictionary<RubbishFileType, ZGK> _scanStates;
        /// <summary>
        /// 缓存构造函数
        /// </summary>
        /// <param name="device">连接进程</param>
        public LTJ(NYF device)
        {
            _device = device;
            appList = new MTJ();
            downloadTempList = new PTJ();
            iTunesSyncList = new PTJ();
            logFileList = new PTJ();
            photoVideoList = new PTJ();
            iTunesRadioList = new PTJ();
            _scanStates = new Dictionary<RubbishFileType, ZGK>();
            _scanStates.Add(RubbishFileType.AppRubbish, ZGK.SCAN_NMAL);
            _scanStates.Add(RubbishFileType.DownloadTemp, ZGK.SCAN_NMAL);
            _scanStates.Add(RubbishFileType.ITunesRadio, ZGK.SCAN_NMAL);
            _scanStates.Add(RubbishFileType.ITunesSync, ZGK.SCAN_NMAL);
            _scanStates.Add(RubbishFileType.LogFile, ZGK.SCAN_NMAL);
            _scanStates.Add(RubbishFileType.PhotoVideo, ZGK.SCAN_NMAL);
        }

        /// <summary>
        /// 清理垃圾数据
        /// </summary>
        /// <param name="rubbScanType">清理的类型</param>
        /// <param name="rubFilesCleanner">一些相关信息</param>
        /// <param name="handler">进度回调函数</param>
        /// <param name="stateInfo">回调数据</param>
        /// <returns>清理命令</returns>
        public AGK Clean(RubbishFileType rubbScanType, OPC rubFilesCleanner, NPC rubbishFilesCleaner, SyncCompletedHandler handler, Object stateInfo)
        {
            // Clean and Restore differ only in the cleanOrRestore flag passed to FTJ. IB(false)
            // starts the work, and the returned command lets the caller track it.
            FTJ cleaner = new FTJ(this, rubbScanType, _device.VC, rubFilesCleanner, rubbishFilesCleaner, handler, true, stateInfo);
            cleaner.IB(false);
            return cleaner;
        }

        /// <summary>
        /// 恢复指定类型的垃圾数据
        /// </summary>
        /// <param name="rubbScanType">恢复的类型</param>
        /// <param name="rubFilesCleanner">一些相关信息</param>
        /// <param name="handler">进度回调函数</param>
        /// <param name="stateInfo">回调数据</param>
        /// <returns>恢复命令</returns>
        public AGK Restore(RubbishFileType rubbScanType, OPC rubFilesCleanner, NPC rubbishFilesCleaner, SyncCompletedHandler handler, Object stateInfo)
        {
            FTJ restore = new FTJ(this, rubbScanType, _device.VC, rubFilesCleanner, rubbishFilesCleaner, handler, false, stateInfo);
            restore.IB(false);
            return restore;
        }

        /// <summary>
        /// 获取指定类型的扫描状态
        /// </summary>
        /// <param name="type">文件类型</param>
        public ZGK GetScanState(RubbishFileType type)
        {
            // Throws KeyNotFoundException for a type not added in the constructor, such as
            // None, and throws NullReferenceException after Dispose.
            return _scanStates[type];
        }

        /// <summary>
        /// 改变清理还是恢复的进度
        /// </summary>
        /// <param name="type">文件类型</param>
        /// <param name="state">文件状态</param>
        public void SetScanState(RubbishFileType type, ZGK state)
        {
            // Failures are swallowed, so after Dispose has nulled the dictionary this call does
            // nothing. State updates from a pass still running then disappear without error.
            try
            {
                _scanStates[type] = state;
            }
            catch { }
        }

        /// <summary>
        /// 清空缓存
        /// </summary>
        public void Dispose()
        {
            // Each list is emptied and the field nulled. Any FTJ still running against this cache
            // will then hit null references when it touches these fields.
            if (appList != null)
            {
                appList.Clear();
                appList = null;
            }

            if (downloadTempList != null)
            {
                downloadTempList.Clear();
                downloadTempList = null;
            }

            if (iTunesSyncList != null)
            {
                iTunesSyncList.Clear();
                iTunesSyncList = null;
            }

            if (logFileList != null)
            {
                logFileList.Clear();
                logFileList = null;
            }

            if (photoVideoList != null)
            {
                photoVideoList.Clear();
                photoVideoList = null;
            }

            if (iTunesRadioList != null)
            {
                iTunesRadioList.Clear();
                iTunesRadioList = null;
            }
            if (_scanStates != null)
            {
                _scanStates.Clear();
                _scanStates = null;
            }
        }

        /// <summary>
        /// 根据指定类型的文件返回垃圾文件的Cache数据
        /// </summary>
        /// <param name="type">指定类型的RubbishFileType</param>
        /// <returns>对应类型的缓存，应用垃圾和None返回null</returns>
        public SPC FindRubbishFilesCache(RubbishFileType type)
        {
            switch (type)
            {
                case RubbishFileType.DownloadTemp:
                    return downloadTempList;
                case RubbishFileType.ITunesRadio:
                    return iTunesRadioList;
                case RubbishFileType.ITunesSync:
                    return iTunesSyncList;
                case RubbishFileType.LogFile:
                    return logFileList;
                case RubbishFileType.PhotoVideo:
                    return photoVideoList;
                case RubbishFileType.None:
                case RubbishFileType.AppRubbish:
                    return null;
                default:
                    throw (new ArgumentException("SpaceCleanUp.Caches.FindRubbishFilesCache，" + "Invalid argument deviceIndex:" + type));
            }
        }
        public QPC AppJunkList
        {
            // Exposes the app junk through QPC. FindRubbishFilesCache returns null for app junk,
            // so this property is the way to reach it.
            get
            {
                return appList;
            }
        }
    }

    /// <summary>
    /// 照片缓存文件
    /// </summary>
    public class MTJ : List<RPC>, QPC
    {
        private long _totalSize;
        private long _syncSetSize;
        public MTJ() : base()
        {

        }

        /// <summary>
        /// 返回匹配编号的文件
        /// </summary>
        /// <param name="indentify">文件编号</param>
        /// <returns>返回匹配编号的文件</returns>
        public RPC FindByIdentifier(string indentify)
        {
            foreach (RPC item in this)
            {
                // The as-cast yields null for any entry that is not an NTJ, and the next line then
                // throws. Every entry is assumed to be an NTJ.
                NTJ rfInfo = item as NTJ;
                if (rfInfo.Indentifier.Equals(indentify))
                {
                    return rfInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// 照片的总大小
        /// </summary>
        public long TotalSize
        {
            // These sizes are kept separately from the list's contents, so they are not recomputed
            // when items are added or cleared.
            get { return _totalSize; }
            set { _totalSize = value; }
        }

        /// <summary>
        /// 每个同步集照片的总大小
        /// </summary>
        public long SyncSetSize
        {
            get { return _syncSetSize; }
            set { _syncSetSize = value; }
        }
    }
}
