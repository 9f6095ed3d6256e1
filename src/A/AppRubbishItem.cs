/*
 * Tracks one app's rubbish in three file lists (cache, cookie and temp) and derives its totals
 * from them. The total and selected size and count getters add up the three lists on every read
 * and store the sum in a field, so a value given to a setter lasts only until the next get.
 * SetIgnore changes the ignore type of one list or of all three, and ApplyIgnore adjusts those
 * lists' selected totals to match. Store and Apply each build an OYX over the device and pass it
 * the owning collection, this item and the rubbish type.
 */
using ZALRELIN.Device;
using Tasks;
namespace A
{
    internal class AppRubbishItem : AppItemInfo, GMW, QMW
    {
        /// <summary>
        /// Starts with three empty lists so the summing getters and SetIgnore work before any
        /// Set*List call. owner and device are kept as given, with no null check.
        /// </summary>
        public AppRubbishItem(AppRubbishCollection owner, JVL device)
        {
            this.owner = owner;
            this.device = device;
            this.selectedCount = 0;
            this.selectedSize = 0L;
            this.cacheList = new RubbishFileList();
            this.cookieList = new RubbishFileList();
            this.tempList = new RubbishFileList();
        }

        public long TotalSize
        {
            get
            {
                // Example: cache 100, cookie 20 and temp 0 bytes give 120. The field is
                // overwritten, so a value assigned through the setter is replaced here.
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
                // Counts come from each list's TotalCounts, not from the number of entries in the
                // list.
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
                // Sums the lists' own SelectedSize values, which ApplyIgnore raises and lowers;
                // the zero set in the constructor is overwritten on the first read.
                this.selectedSize = this.cacheList.SelectedSize + this.cookieList.SelectedSize + this.tempList.SelectedSize;
                return this.selectedSize;
            }
            set
            {
                this.selectedSize = value;
            }
        }

        public int SelectedCount
        {
            get
            {
                this.selectedCount = this.cacheList.SelectedCount + this.cookieList.SelectedCount + this.tempList.SelectedCount;
                return this.selectedCount;
            }
            set
            {
                this.selectedCount = value;
            }
        }
        /// <summary>
        /// Replaces the list reference rather than merging, and totals follow the new list from the
        /// next read. A null list makes the summing getters and SetIgnore throw.
        /// </summary>
        public void SetCacheList(RubbishFileList list)
        {
            this.cacheList = list;
        }

        public void SetCookieList(RubbishFileList list)
        {
            this.cookieList = list;
        }

        public void SetTempList(RubbishFileList list)
        {
            this.tempList = list;
        }

        /// <summary>
        /// Hands out the same list object through the YMW interface, so holders see later changes
        /// that ApplyIgnore makes to its selected totals.
        /// </summary>
        public YMW CacheList
        {
            get
            {
                return this.cacheList;
            }
        }

        public YMW CookieList
        {
            get
            {
                return this.cookieList;
            }
        }

        public YMW TempList
        {
            get
            {
                return this.tempList;
            }
        }

        /// <summary>
        /// Cache, Cookie and Temp each map to their own list; Total applies to all three and sums the
        /// results; other values return an empty result.
        /// </summary>
        public IgnoreResult SetIgnore(AppRubbishType rubbishType, AppIgnoreType ignoreType)
        {
            IgnoreResult result = new IgnoreResult();
            switch(rubbishType)
            {
                case AppRubbishType.Cache:
                    this.cacheList.IgnoreType = ignoreType;
                    result = this.ApplyIgnore(this.cacheList, ignoreType);
                    break;
                case AppRubbishType.Cookie:
                    this.cookieList.IgnoreType = ignoreType;
                    result = this.ApplyIgnore(this.cookieList, ignoreType);
                    break;
                case AppRubbishType.Temp:
                    this.tempList.IgnoreType = ignoreType;
                    result = this.ApplyIgnore(this.tempList, ignoreType);
                    break;
                // Example: if 2 cache files of 10 bytes each and 1 temp file of 5 bytes change
                // type, the result is Size 25 and Count 3.
                case AppRubbishType.Total:
                    this.cookieList.IgnoreType = ignoreType;
                    this.cacheList.IgnoreType = ignoreType;
                    this.tempList.IgnoreType = ignoreType;
                    IgnoreResult cache = this.ApplyIgnore(this.cacheList, ignoreType);
                    IgnoreResult cookie = this.ApplyIgnore(this.cookieList, ignoreType);
                    IgnoreResult temp = this.ApplyIgnore(this.tempList, ignoreType);
                    result.Size = cache.Size + cookie.Size + temp.Size;
                    result.Count = cache.Count + cookie.Count + temp.Count;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Store and Apply create a new OYX on every call and differ only in calling Z or I. The
        /// bool comes straight from that call.
        /// </summary>
        public bool Store(AppRubbishType rubbishType)
        {
            OYX store = new OYX(this.device);
            return store.Z(this.owner, this, rubbishType);
        }

        public bool Apply(AppRubbishType rubbishType)
        {
            OYX store = new OYX(this.device);
            return store.I(this.owner, this, rubbishType);
        }

        /// <summary>
        /// Updates the list's selected totals and returns how many files changed and their size;
        /// files already marked System keep their type and are not counted.
        /// </summary>
        private IgnoreResult ApplyIgnore(RubbishFileList list, AppIgnoreType ignoreType)
        {
            IgnoreResult result = new IgnoreResult();
            // An empty list returns a zero result and leaves its totals untouched.
            if(list.Count > 0)
            {
                // The selected totals change only by the files whose type changes.
                RubbishFileItem file;
                foreach(EMW emw in list)
                {
                    file = emw as RubbishFileItem;
                    if(file.IgnoreType != ignoreType)
                    {
                        if(file.IgnoreType != AppIgnoreType.System)
                        {
                            // Any target other than User adds the file to the selection, and User
                            // removes it. Example: SelectedSize 300 with a 120-byte file moving to
                            // User gives 180, and SelectedCount drops by one.
                            if(ignoreType != AppIgnoreType.User)
                            {
                                list.SelectedSize += file.Size;
                                list.SelectedCount += 1;
                            }
                            else
                            {
                                list.SelectedSize -= file.Size;
                                list.SelectedCount -= 1;
                                // Clamps at zero so the totals cannot go negative. Example: 50
                                // minus a 120-byte file gives 0, not -70.
                                if(list.SelectedSize < 0L)
                                {
                                    list.SelectedSize = 0L;
                                }
                                if(list.SelectedCount < 0)
                                {
                                    list.SelectedCount = 0;
                                }
                            }
                            // Only files whose type actually changes are counted, in either
                            // direction; files already at the target type or marked System add
                            // nothing.
                            result.Count++;
                            result.Size += file.Size;
                        }
                    }
                    // Runs for every file, including those already at the target, and never
                    // overwrites System. System files therefore never enter or leave the selection
                    // here.
                    if(file.IgnoreType != AppIgnoreType.System)
                    {
                        file.IgnoreType = ignoreType;
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Cached results of the summing getters; each getter overwrites its field before returning
        /// it.
        /// </summary>
        private long totalSize;
        private int totalCount;
        private AppRubbishCollection owner;

        private JVL device;
        private long selectedSize;
        private int selectedCount;
        private RubbishFileList cacheList;
        private RubbishFileList cookieList;
        private RubbishFileList tempList;

    }
}
