/*
 * Keeps lists of file items, each with a name, size, path, file type and ignore type, and moves
 * items between ignore states while keeping each list's selected count and size in step. NTJ owns
 * three PTJ lists for cache, cookie and temp, and its total and selected properties re-sum those
 * lists on every read. SetListIgnoreType picks one list or all three and stamps the list-wide
 * type. ApplyIgnoreType then walks each chosen list, adding each changed item's size to the
 * selection or subtracting it, and returns an IgnoreChange tally. DB and EB pass the owner, this
 * object and a rubbish type to a new LSJ built from the stored context. The file also declares
 * backup-related interfaces, enums and delegates.
 */
using System.Collections.Generic;
using ZALRELIN;
using System.Diagnostics;

using VFSLibrary;
namespace A
{
    /// <summary>
    /// Tally of an ignore-type change: Count is how many items changed type and Size is the sum of
    /// their sizes. Both start at zero.
    /// </summary>
    public class IgnoreChange
    {
        public int Count;
        public long Size = 0;
        public IgnoreChange()
        {
            Size = 0L;
            Count = 0;
        }

    }

    public interface IiOSManagers
    {
        IiTunes ITunesManager { get; }
        PPC CleanManager { get; }
        GPC CompressManager { get; }
        CPC AppUninstallManager { get; }

    }

    public enum PSJ
    {
        I,
        Z,
        AB,
        BB,
    }

    public enum QSJ
    {
        I,
        Z,
    }

    /// <summary>
    /// Every named code except Unknown is negative, so zero maps to Unknown.
    /// </summary>
    internal enum AppleBackupErrorCode
    {
        Unknown = 0,
        OnlyALockdownDeviceIdentifierIsSupported = -2,
        ErrorAttachingTodevice = -19,
        UUIDInvalid = -20,
        PasswordError = -31,
        NoBackupExists = -32,
        DeviceIsLocked = -35,
        DiskIsFull = -36,
        FindMyiPhone = -37,
    }

    public delegate int WhenBackupFiles(string BackupFilepath);

    public enum BackupType
    {
        RandomPathBackup,
        SpecialPathBackup,
        ItunesPathBackup,
    }
    public interface IiTunes
    {
        AGK ItunesBackup(ZALRELIN.Device.SyncCompletedHandler completed, string backupFolder);
        /// <summary>
        /// bstop and bBackupAttach are true when callers omit them.
        /// </summary>
        AGK ItunesBackup(ZALRELIN.Device.SyncCompletedHandler completed, string backupFolder, WhenBackupFiles backupNotice, string[] backupfiles, object userState, bool bstop = true, bool bBackupAttach = true);
        ITK BackupAndCopyFiles(ZALRELIN.Device.SyncCompletedHandler completed, string backupFolder, bool isDeleteFiles, string[] findfiles, object userState);
        AGK ItunesRestore(ZALRELIN.Device.SyncCompletedHandler completed, string restoreFolder, string Password);
        int CheckEncryBeforeBackup(ZALRELIN.Device.SyncCompletedHandler completed, object userState);
        bool IsEncryAfterBackup(string backupFolder);
        void DeleteAllBackupFiles();
        string GetBackupFolder(BackupType backupType);
    }

    internal delegate void TSJ(long size, BWF.AWF photo);

    internal delegate void USJ(BWF.AWF photo);

    /// <summary>
    /// List of file items that also carries its own total and selected counters and a list-wide
    /// ignore type. The counters are plain stored values that adding or removing items does not
    /// change. NTJ.ApplyIgnoreType adjusts the selected pair.
    /// </summary>
    public class PTJ : List<TPC>, SPC
    {
        /// <summary>
        /// DebuggerBrowsable Never hides these backing fields in the debugger, so only the
        /// properties show there.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long totalFileSize;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int totalCounts;

        private int selectedCount;

        private long selectedSize;

        private ZALRELIN.Device.AppIgnoreType ignoreType;

        public long TotalFileSize
        {
            get
            {
                return totalFileSize;
            }
            set
            {
                totalFileSize = value;
            }
        }

        public int TotalCounts
        {
            get
            {
                return totalCounts;
            }
            set
            {
                totalCounts = value;
            }
        }

        public int SelectedCount
        {
            get
            {
                return selectedCount;
            }
            set
            {
                selectedCount = value;
            }
        }

        public long SelectedSize
        {
            get
            {
                return selectedSize;
            }
            set
            {
                selectedSize = value;
            }
        }

        /// <summary>
        /// Scans the list in order and returns the first item whose AB equals the given string by
        /// ordinal, case-sensitive comparison through EUJ.I. It returns null when nothing matches,
        /// which includes an empty list. With duplicate paths only the first one is found.
        /// </summary>
        public TPC I(string I)
        {
            foreach (TPC current in this)
            {
                if (EUJ.I(current.AB, I))
                {
                    TPC result = current;
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// List-wide ignore type, written by NTJ.SetListIgnoreType before it reapplies the type
        /// item by item. Each item still keeps its own CB value.
        /// </summary>
        public ZALRELIN.Device.AppIgnoreType Z
        {
            get
            {
                return ignoreType;
            }
            set
            {
                ignoreType = value;
            }
        }
    }

    /// <summary>
    /// Concrete item type for PTJ lists. NTJ.ApplyIgnoreType casts every list item to it, so any
    /// other TPC kind in those lists throws there.
    /// </summary>
    public class QTJ : TPC
    {
        private string name;

        private long size;

        private string path;

        private ZALRELIN.Device.RubbishFileType fileType;

        private ZALRELIN.Device.AppIgnoreType ignoreType;

        public string I
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public long Z
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        /// <summary>
        /// Path that PTJ.I matches against.
        /// </summary>
        public string AB
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        public ZALRELIN.Device.RubbishFileType BB
        {
            get
            {
                return fileType;
            }
            set
            {
                fileType = value;
            }
        }

        /// <summary>
        /// Per-item ignore type. Once it is System, ApplyIgnoreType never overwrites it.
        /// </summary>
        public ZALRELIN.Device.AppIgnoreType CB
        {
            get
            {
                return ignoreType;
            }
            set
            {
                ignoreType = value;
            }
        }

        /// <summary>
        /// Starts with empty strings, zero size and None for both types, so PTJ.I and
        /// ApplyIgnoreType compare against values rather than null.
        /// </summary>
        public QTJ()
        {
            path = string.Empty;
            size = 0L;
            name = string.Empty;
            fileType = ZALRELIN.Device.RubbishFileType.None;
            ignoreType = ZALRELIN.Device.AppIgnoreType.None;
        }
    }

    /// <summary>
    /// Derives its totals from three PTJ lists. The owner and context are used only to build the
    /// LSJ calls in DB and EB.
    /// </summary>
    internal class NTJ : OSJ, RPC, BPC
    {
        private long totalSize;

        private int totalCount;

        private XYE context;

        private MTJ owner;

        private long selectedSize;

        private int selectedCount;

        private PTJ cacheList;

        private PTJ cookieList;

        private PTJ tempList;

        public long TotalSize
        {
            get
            {
                // Each read recomputes the sum from the three lists and stores it. A value written
                // through the setter therefore lasts only until the next read.
                this.totalSize = this.cacheList.TotalFileSize + this.cookieList.TotalFileSize + this.tempList.TotalFileSize;
                return this.totalSize;
            }
            set
            {
                this.totalSize = value;
            }
        }

        public int TotalCount
        {
            get
            {
                // Same pattern as TotalSize: for example, lists with 3, 0 and 4 items read as 7.
                this.totalCount = this.cacheList.TotalCounts + this.cookieList.TotalCounts + this.tempList.TotalCounts;
                return this.totalCount;
            }
            set
            {
                this.totalCount = value;
            }
        }

        public long SelectedSize
        {
            get
            {
                // Selected size is always the sum over the cache, cookie and temp lists; for
                // example 10 + 20 + 30 bytes reads as 60.
                this.selectedSize = this.cacheList.SelectedSize + this.cookieList.SelectedSize + this.tempList.SelectedSize;
                return this.selectedSize;
            }
            set
            {
                // Overwritten by the next read of the getter, which re-sums the lists.
                this.selectedSize = value;
            }
        }

        public int SelectedCount
        {
            get
            {
                // Summed the same way as SelectedSize, so one item selected in each list reads as
                // 3.
                this.selectedCount = this.cacheList.SelectedCount + this.cookieList.SelectedCount + this.tempList.SelectedCount;
                return this.selectedCount;
            }
            set
            {
                this.selectedCount = value;
            }
        }

        public void SetCacheList(PTJ list)
        {
            // Stores the caller's instance rather than a copy, so later changes to that list show
            // up in the totals. A null list makes the sum getters throw NullReferenceException.
            this.cacheList = list;
        }

        public void SetCookieList(PTJ list)
        {
            this.cookieList = list;
        }

        public void SetTempList(PTJ list)
        {
            this.tempList = list;
        }

        /// <summary>
        /// Starts with three empty lists, so every total reads zero and the getters have non-null
        /// lists before any Set...List call.
        /// </summary>
        public NTJ(MTJ owner, XYE context)
        {
            this.owner = owner;
            this.context = context;
            this.selectedCount = 0;
            this.selectedSize = 0L;
            this.cacheList = new PTJ();
            this.cookieList = new PTJ();
            this.tempList = new PTJ();
        }

        /// <summary>
        /// Returns the same instance the totals read from, typed as SPC, so changes made through it
        /// affect NTJ's sums.
        /// </summary>
        public SPC CacheList
        {
            get
            {
                return this.cacheList;
            }
        }

        public SPC CookieList
        {
            get
            {
                return this.cookieList;
            }
        }

        public SPC TempList
        {
            get
            {
                return this.tempList;
            }
        }

        /// <summary>
        /// The list-wide type is set before the items are walked. Any rubbish type not handled
        /// below leaves all lists and items untouched and returns the zero tally created here.
        /// </summary>
        public IgnoreChange SetListIgnoreType(ZALRELIN.Device.AppRubbishType type, ZALRELIN.Device.AppIgnoreType ignoreType)
        {
            IgnoreChange result = new IgnoreChange();
            switch (type)
            {
                case ZALRELIN.Device.AppRubbishType.Cache:
                    this.cacheList.Z = ignoreType;
                    result = this.ApplyIgnoreType(this.cacheList, ignoreType);
                    break;
                case ZALRELIN.Device.AppRubbishType.Cookie:
                    this.cookieList.Z = ignoreType;
                    result = this.ApplyIgnoreType(this.cookieList, ignoreType);
                    break;
                case ZALRELIN.Device.AppRubbishType.Temp:
                    this.tempList.Z = ignoreType;
                    result = this.ApplyIgnoreType(this.tempList, ignoreType);
                    break;
                // All three lists are updated and their results summed; for example 2 files of 5
                // bytes plus 1 file of 7 bytes gives Count 3 and Size 17.
                case ZALRELIN.Device.AppRubbishType.Total:
                    {
                        this.cookieList.Z = ignoreType;
                        this.cacheList.Z = ignoreType;
                        this.tempList.Z = ignoreType;
                        IgnoreChange cacheResult = this.ApplyIgnoreType(this.cacheList, ignoreType);
                        IgnoreChange cookieResult = this.ApplyIgnoreType(this.cookieList, ignoreType);
                        IgnoreChange tempResult = this.ApplyIgnoreType(this.tempList, ignoreType);
                        result.Size = cacheResult.Size + cookieResult.Size + tempResult.Size;
                        result.Count = cacheResult.Count + cookieResult.Count + tempResult.Count;
                        break;
                    }
            }

            return result;
        }


        /// <summary>
        /// Builds a fresh LSJ from the stored context on each call and returns its Z result for the
        /// owner, this object and the given type. EB does the same through LSJ.I.
        /// </summary>
        public bool DB(ZALRELIN.Device.AppRubbishType I)
        {
            LSJ cleaner = new LSJ(this.context);
            return cleaner.Z(this.owner, this, I);
        }

        public bool EB(ZALRELIN.Device.AppRubbishType I)
        {
            LSJ cleaner = new LSJ(this.context);
            return cleaner.I(this.owner, this, I);
        }

        /// <summary>
        /// Reapplies an ignore type to every item in one list and adjusts that list's selection
        /// totals by the items that change. An empty list is left as is and yields a zero result.
        /// </summary>
        private IgnoreChange ApplyIgnoreType(PTJ list, ZALRELIN.Device.AppIgnoreType ignoreType)
        {
            IgnoreChange result = new IgnoreChange();
            if (list.Count > 0)
            {
                foreach (TPC current in list)
                {
                    // Hard cast: an item that is not a QTJ throws InvalidCastException and stops
                    // the walk partway, leaving the earlier items already updated.
                    QTJ file = IVJ.I(current);
                    // Items already at the requested type, and items marked System, are
                    // neither counted nor re-totalled.
                    if (file.CB != ignoreType && file.CB != ZALRELIN.Device.AppIgnoreType.System)
                    {
                        // Any target other than User, System included, adds the item to the
                        // selection, while User removes it. Example: two None items of 5 and 7
                        // with SelectedSize 12 and SelectedCount 2, set to User, end with 0 and 0
                        // and a tally of Count 2 and Size 12.
                        if (ignoreType != ZALRELIN.Device.AppIgnoreType.User)
                        {
                            list.SelectedSize += file.Z;
                            list.SelectedCount += 1;
                        }
                        else
                        {
                            // The clamps below hold the totals at zero.
                            list.SelectedSize -= file.Z;
                            list.SelectedCount -= 1;
                            if (list.SelectedSize < 0L)
                            {
                                list.SelectedSize = 0L;
                            }

                            if (list.SelectedCount < 0)
                            {
                                list.SelectedCount = 0;
                            }
                        }

                        // Each changed item is counted once, whichever way the selection moved.
                        result.Count++;
                        result.Size += file.Z;
                    }
                    // A System mark stays whatever the new type is.
                    if (file.CB != ZALRELIN.Device.AppIgnoreType.System)
                    {
                        file.CB = ignoreType;
                    }
                }
            }

            return result;
        }
    }
}
