/*
 * Holds the junk-cleaning state for one device: an application junk list, five per-category file
 * lists and a load state per category, all created empty in the constructor. ScanRubbish and
 * CleanUp each hand this manager and the device's BaseDevice to a new QuickCleanTask, start it at
 * once and return it; the two differ only in the true or false flag they pass. Each application
 * entry keeps cache, cookie and temp file lists and sums their sizes and counts on every read.
 * Changing an ignore flag walks a file list, moves file sizes in or out of the list's not-ignored
 * totals, and reports the change through an IgnoreChange. Dispose clears and drops every list and
 * the state map.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;
using System.Data.SQLite;
namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// iOS 垃圾清理管理器
    /// </summary>
    internal class IOSRubbishCleanManager : IRubbishCleanManager, IDisposable
    {
        /// <summary>
        /// Owning device; only its BaseDevice is used, and it is passed to every task this manager
        /// starts.
        /// </summary>
        IOSDevice device;
        /// <summary>
        /// App junk entries, returned by AppJunkList; the five file lists below are returned by
        /// GetRubbishList, one per category.
        /// </summary>
        internal AppRubbishList appList;
        internal RubbishFileList logFileList;
        internal RubbishFileList photoVideoList;
        internal RubbishFileList iTunesRadioList;
        internal RubbishFileList iTunesSyncList;
        internal RubbishFileList downloadTempList;
        /// <summary>
        /// Load state per category, holding exactly the six categories added in the constructor and
        /// not None, so GetLoadState(None) throws KeyNotFoundException.
        /// </summary>
        Dictionary<RubbishFileType, SyncState> typeStateDic;

        public IOSRubbishCleanManager(IOSDevice device)
        {
            this.device = device;
            this.appList = new AppRubbishList();
            this.logFileList = new RubbishFileList();
            this.photoVideoList = new RubbishFileList();
            this.iTunesRadioList = new RubbishFileList();
            this.iTunesSyncList = new RubbishFileList();
            this.downloadTempList = new RubbishFileList();
            this.typeStateDic = new Dictionary<RubbishFileType, SyncState>();
            typeStateDic.Add(RubbishFileType.AppRubbish, SyncState.None);
            typeStateDic.Add(RubbishFileType.DownloadTemp, SyncState.None);
            typeStateDic.Add(RubbishFileType.ITunesRadio, SyncState.None);
            typeStateDic.Add(RubbishFileType.ITunesSync, SyncState.None);
            typeStateDic.Add(RubbishFileType.LogFile, SyncState.None);
            typeStateDic.Add(RubbishFileType.PhotoVideo, SyncState.None);
        }

        /// <summary>
        /// The task is started before it is returned, so the caller only tracks it; the one
        /// difference from CleanUp is the true flag passed to QuickCleanTask.
        /// </summary>
        public IAsyncTask ScanRubbish(RubbishFileType rubbishType, CleaningItemChangedHandler cleaningChanged, CleanContentChangedHandler contentChanged, SyncCompletedHandler complete, object userState)
        {
            QuickCleanTask task = new QuickCleanTask(this, rubbishType, device.BaseDevice, cleaningChanged, contentChanged, complete, true, userState);
            task.Start(false);
            return task;
        }

        /// <summary>
        /// Same as ScanRubbish except that it passes false to the task.
        /// </summary>
        public IAsyncTask CleanUp(RubbishFileType rubbishType, CleaningItemChangedHandler cleaningChanged, CleanContentChangedHandler contentChanged, SyncCompletedHandler complete, object userState)
        {
            QuickCleanTask task = new QuickCleanTask(this, rubbishType, device.BaseDevice, cleaningChanged, contentChanged, complete, false, userState);
            task.Start(false);
            return task;
        }

        /// <summary>
        /// A category outside the six seeded keys throws KeyNotFoundException, and after Dispose
        /// the null map throws NullReferenceException.
        /// </summary>
        public SyncState GetLoadState(RubbishFileType type)
        {
            return typeStateDic[type];
        }

        public void SetLoadState(RubbishFileType type, SyncState state)
        {
            // Indexer assignment adds a missing key instead of throwing, so the catch only
            // swallows the null-map case after Dispose, where the state is dropped with no error.
            try
            {
                typeStateDic[type] = state;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each field is null-checked, cleared and then set to null, so a second call does nothing;
        /// afterwards GetRubbishList and AppJunkList return null.
        /// </summary>
        public void Dispose()
        {
            if (appList != null)
            {
                appList.Clear();
                appList = null;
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
            if (iTunesSyncList != null)
            {
                iTunesSyncList.Clear();
                iTunesSyncList = null;
            }
            if (downloadTempList != null)
            {
                downloadTempList.Clear();
                downloadTempList = null;
            }
            if (typeStateDic != null)
            {
                typeStateDic.Clear();
                typeStateDic = null;
            }
        }

        /// <summary>
        /// App junk has no flat file list here and is reached through AppJunkList, so AppRubbish,
        /// like None, yields null.
        /// </summary>
        public IRubbishFileList GetRubbishList(RubbishFileType type)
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
                    // Reached by any value outside the listed members, such as an arbitrary
                    // integer cast to the enum.
                    throw new ArgumentException("Unknown RubbishType: " + type);
            }
        }

        public IAppRubbishList AppJunkList
        {
            get { return appList; }
        }
    }

    public class AppRubbishList : List<IAppRubbish>, IAppRubbishList
    {
        public AppRubbishList() : base() { }
        /// <summary>
        /// Linear search that returns the first entry whose identifier is ordinally equal, or null;
        /// the foreach casts each element to AppRubbishItem, so an element of another IAppRubbish
        /// type throws InvalidCastException.
        /// </summary>
        public IAppRubbish Find(string indentifier)
        {
            foreach (AppRubbishItem item in this)
                if (item.Indentifier == indentifier)
                    return item;
            return null;
        }

        /// <summary>
        /// Plain stored values, not summed from the entries, unlike the computed totals on each
        /// AppRubbishItem.
        /// </summary>
        public long TotalSize { get; set; }

        public long TotalCount { get; set; }
    }


    internal class AppRubbishItem : AppItemInfo, IAppRubbish
    {
        /// <summary>
        /// Starts with three fresh empty lists so the summing getters work before any Set call; the
        /// owning list and the device are kept for Ignore and CancelIgnore.
        /// </summary>
        public AppRubbishItem(AppRubbishList appList, AMDevice device)
        {
            this.appList = appList;
            this.baseDev = device;
            this.normalCount = 0;
            this.normalSize = 0;
            this.cacheList = new RubbishFileList();
            this.cookieList = new RubbishFileList();
            this.tempList = new RubbishFileList();
        }

        long totalSize;

        public long TotalSize
        {
            get
            {
                // Recomputed on every read from the three lists, so a value written through the
                // setter is overwritten at the next get; for example, cache 100, cookie 20 and
                // temp 5 give 125.
                totalSize = cacheList.TotalFileSize + cookieList.TotalFileSize + tempList.TotalFileSize;
                return totalSize;
            }
            set { totalSize = value; }
        }

        int totalCount;

        public int TotalCount
        {
            get
            {
                // Same recompute-on-read rule, using TotalCounts; the result is an int here, while
                // the AppRubbishList totals are long.
                totalCount = cacheList.TotalCounts + cookieList.TotalCounts + tempList.TotalCounts;
                return totalCount;
            }
            set { totalCount = value; }
        }
        AMDevice baseDev;
        AppRubbishList appList;

        long normalSize;
        int normalCount;
        public long NormalSize
        {
            get
            {
                // Sums only the not-ignored sizes, which SetListItemIgnoretype keeps current per
                // list; for example, cache 60 with cookie and temp at 0 gives 60.
                normalSize = cacheList.NormalSize + cookieList.NormalSize + tempList.NormalSize;
                return normalSize;
            }
            set { normalSize = value; }
        }
        public int NormalCount
        {
            get
            {
                normalCount = cacheList.NormalCount + cookieList.NormalCount + tempList.NormalCount;
                return normalCount;
            }
            set { normalCount = value; }
        }

        RubbishFileList cacheList;
        RubbishFileList cookieList;
        RubbishFileList tempList;

        /// <summary>
        /// Replaces the list outright; a null argument makes the summing getters and
        /// SetListIgnoreType throw NullReferenceException.
        /// </summary>
        public void SetCacheList(RubbishFileList info)
        {
            cacheList = info;
        }
        public void SetCookieList(RubbishFileList info)
        {
            cookieList = info;
        }
        public void SetTmpList(RubbishFileList info)
        {
            tempList = info;
        }

        public IRubbishFileList CacheList
        {
            get { return cacheList; }
        }

        public IRubbishFileList CookieList
        {
            get { return cookieList; }
        }

        public IRubbishFileList TempList
        {
            get { return tempList; }
        }

        /// <summary>
        /// 设置清理项的清理项属性-是否忽略
        /// </summary>
        public IgnoreChange SetListIgnoreType(AppRubbishType type, AppIgnoreType ignoretype)
        {
            // Starts at zero, so an unlisted AppRubbishType returns a zero change and touches
            // nothing.
            IgnoreChange igch = new IgnoreChange();
            switch (type)
            {
                case AppRubbishType.Cache:
                    // The list-level flag is set before the per-file pass, so the list records the
                    // requested flag even when every file in it is System-marked and stays
                    // unchanged.
                    cacheList.IgnoreType = ignoretype;
                    igch = SetListItemIgnoretype(cacheList, ignoretype);
                    break;
                case AppRubbishType.Cookie:
                    cookieList.IgnoreType = ignoretype;
                    igch = SetListItemIgnoretype(cookieList, ignoretype);
                    break;
                case AppRubbishType.Temp:
                    tempList.IgnoreType = ignoretype;
                    igch = SetListItemIgnoretype(tempList, ignoretype);
                    break;
                // Applies the flag to all three lists and adds up their changes; for example, two
                // 50-byte cache files and one 10-byte temp file that change give Count 3 and Size
                // 110.
                case AppRubbishType.Total:
                    cookieList.IgnoreType = ignoretype;
                    cacheList.IgnoreType = ignoretype;
                    tempList.IgnoreType = ignoretype;
                    IgnoreChange igch1 = SetListItemIgnoretype(cacheList, ignoretype);
                    IgnoreChange igch2 = SetListItemIgnoretype(cookieList, ignoretype);
                    IgnoreChange igch3 = SetListItemIgnoretype(tempList, ignoretype);
                    igch.Size = igch1.Size + igch2.Size + igch3.Size;
                    igch.Count = igch1.Count + igch2.Count + igch3.Count;
                    break;
                default:
                    break;
            }
            return igch;
        }

        public bool Ignore(AppRubbishType type)
        {
            // A new AppManger is built for each call; the owning list and this entry are handed
            // over, and its bool result is returned unchanged.
            AppManger appM = new AppManger(baseDev);
            return appM.AddUserIgnore(appList, this, type);
        }

        public bool CancelIgnore(AppRubbishType type)
        {
            AppManger appM = new AppManger(baseDev);
            return appM.DelUserIgnore(appList, this, type);
        }

        /// <summary>
        /// 设置清理项下文件的清理项属性-是否忽略
        /// </summary>
        private IgnoreChange SetListItemIgnoretype(RubbishFileList rubblist, AppIgnoreType ignoretype)
        {
            // Returned with zero count and size when the list is empty.
            IgnoreChange igchange = new IgnoreChange();
            // Totals are adjusted only by the files whose flag changes.
            if (rubblist.Count > 0)
            {
                foreach (RubbishFileInfo fileinfo in rubblist)
                {
                    // A file that already has the requested flag, or is marked System, leaves the
                    // totals alone.
                    if (fileinfo.IgnoreType != ignoretype && fileinfo.IgnoreType != AppIgnoreType.System)//传入和本身的不同，且不是系统要求的忽略
                    {
                        // Any target other than User counts as un-ignoring and adds the file back;
                        // for example, NormalSize 300 and NormalCount 3 with a 100-byte file going
                        // from None to User give 200 and 2, and setting it back to None gives 300
                        // and 3.
                        if (ignoretype != AppIgnoreType.User)
                        {
                            rubblist.NormalSize += fileinfo.FileSize;
                            rubblist.NormalCount += 1;
                        }
                        else
                        {
                            rubblist.NormalSize -= fileinfo.FileSize;
                            rubblist.NormalCount -= 1;
                            // Clamped at zero so the not-ignored totals never go negative when
                            // they are already smaller than the files being removed.
                            if (rubblist.NormalSize < 0)
                            {
                                rubblist.NormalSize = 0;
                            }
                            if (rubblist.NormalCount < 0)
                            {
                                rubblist.NormalCount = 0;
                            }
                        }
                        // Every changed file adds to the count and size whichever way it moved, so
                        // the result holds the amount of change, not its direction.
                        igchange.Count++;
                        igchange.Size += fileinfo.FileSize;
                    }
                    // A System mark stays whatever the new flag is.
                    if (fileinfo.IgnoreType != AppIgnoreType.System)
                    {
                        fileinfo.IgnoreType = ignoretype;
                    }
                }
            }
            return igchange;
        }

    }

    /// <summary>
    /// Result of one ignore-flag change: how many files changed and their combined size, both zero
    /// when nothing changed.
    /// </summary>
    public class IgnoreChange
    {
        /// <summary>
        /// 文件总体大小
        /// </summary>
        public long Size;
        /// <summary>
        /// 文件个数
        /// </summary>
        public int Count;

        public IgnoreChange()
        {
            this.Size = 0;
            this.Count = 0;
        }
    }
    /// <summary>
    /// 文件清理列表
    /// </summary>
    public class RubbishFileList : List<IRubbishFileInfo>, IRubbishFileList
    {
        /// <summary>
        /// 需要清理文件总大小
        /// </summary>
        public long TotalFileSize { get; set; }

        /// <summary>
        /// 需要清理文件总个数
        /// </summary>
        public int TotalCounts { get; set; }

        /// <summary>
        /// The not-ignored count and size are kept apart from TotalCounts and TotalFileSize, which
        /// are plain stored values that ignore changes do not adjust.
        /// </summary>
        int normalcount = 0;
        /// <summary>
        /// 未忽略的文件
        /// </summary>
        public int NormalCount
        {
            get { return normalcount; }
            set { normalcount = value; }
        }

        long normalsize = 0;
        /// <summary>
        /// 未忽略的文件的总大小
        /// </summary>
        public long NormalSize
        {
            get { return normalsize; }
            set { normalsize = value; }
        }

        /// <summary>
        /// Returns the first item whose path is ordinally equal, or null, after a linear scan.
        /// </summary>
        public IRubbishFileInfo Find(string filePath)
        {
            foreach (var item in this)
                if (item.FilePath == filePath)
                    return item;
            return null;
        }

        /// <summary>
        /// List-level flag, starting at the enum's zero value; setting it does not touch the items,
        /// which SetListItemIgnoretype updates on its own.
        /// </summary>
        AppIgnoreType ignoreType;
        public AppIgnoreType IgnoreType
        {
            get { return ignoreType; }
            set { ignoreType = value; }
        }
    }

    public class RubbishFileInfo : IRubbishFileInfo
    {

        string name;
        long size;
        string path;
        RubbishFileType type;
        AppIgnoreType ignore;

        /// <summary>
        /// Strings start empty rather than null, the size at zero, and both the file type and the
        /// ignore flag at None.
        /// </summary>
        public RubbishFileInfo()
        {
            path = string.Empty;
            size = 0;
            name = string.Empty;
            type = RubbishFileType.None;
            ignore = AppIgnoreType.None;
        }

        public string FileName
        {
            get { return name; }
            set { name = value; }
        }

        public long FileSize
        {
            get { return size; }
            set { size = value; }
        }

        public string FilePath
        {
            get { return path; }
            set { path = value; }
        }

        public RubbishFileType FileType
        {
            get { return type; }
            set { type = value; }
        }

        public AppIgnoreType IgnoreType
        {
            get { return ignore; }
            set { ignore = value; }
        }
    }
}
