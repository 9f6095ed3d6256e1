using ZALRELIN.Device;
using Tasks;
namespace A
{
    /// <summary>
    /// Junk for one app kept in three lists; the count and size getters always recompute from the
    /// lists and overwrite the stored field.
    /// </summary>
    internal class AppRubbishItem : XYX, GMW, QMW
    {
        public AppRubbishItem(AppRubbishCollection owner, JVL device)
        {
            this.owner = owner;
            this.device = device;
            this.selectedCount = 0;
            this.selectedSize = 0L;
            this.firstList = new RubbishFileList();
            this.secondList = new RubbishFileList();
            this.thirdList = new RubbishFileList();
        }

        public long TotalSize
        {
            get
            {
                this.totalSize = this.firstList.TotalFileSize + this.secondList.TotalFileSize + this.thirdList.TotalFileSize;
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
                this.totalCount = this.firstList.TotalCounts + this.secondList.TotalCounts + this.thirdList.TotalCounts;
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
                this.selectedSize = this.firstList.SelectedSize + this.secondList.SelectedSize + this.thirdList.SelectedSize;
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
                this.selectedCount = this.firstList.SelectedCount + this.secondList.SelectedCount + this.thirdList.SelectedCount;
                return this.selectedCount;
            }
            set
            {
                this.selectedCount = value;
            }
        }
        public void SetFirstList(RubbishFileList list)
        {
            this.firstList = list;
        }

        public void SetSecondList(RubbishFileList list)
        {
            this.secondList = list;
        }

        public void SetThirdList(RubbishFileList list)
        {
            this.thirdList = list;
        }

        public YMW FirstList
        {
            get
            {
                return this.firstList;
            }
        }

        public YMW SecondList
        {
            get
            {
                return this.secondList;
            }
        }

        public YMW ThirdList
        {
            get
            {
                return this.thirdList;
            }
        }

        /// <summary>
        /// Type 2 maps to the first list and type 1 to the second; type 0 applies to all three and
        /// sums the results; other values return an empty result.
        /// </summary>
        public IgnoreResult SetIgnore(AppRubbishType rubbishType, AppIgnoreType ignoreType)
        {
            IgnoreResult result = new IgnoreResult();
            switch(rubbishType)
            {
                case (AppRubbishType)2:
                    this.firstList.IgnoreType = ignoreType;
                    result = this.ApplyIgnore(this.firstList, ignoreType);
                    break;
                case (AppRubbishType)1:
                    this.secondList.IgnoreType = ignoreType;
                    result = this.ApplyIgnore(this.secondList, ignoreType);
                    break;
                case (AppRubbishType)3:
                    this.thirdList.IgnoreType = ignoreType;
                    result = this.ApplyIgnore(this.thirdList, ignoreType);
                    break;
                case (AppRubbishType)0:
                    this.secondList.IgnoreType = ignoreType;
                    this.firstList.IgnoreType = ignoreType;
                    this.thirdList.IgnoreType = ignoreType;
                    IgnoreResult first = this.ApplyIgnore(this.firstList, ignoreType);
                    IgnoreResult second = this.ApplyIgnore(this.secondList, ignoreType);
                    IgnoreResult third = this.ApplyIgnore(this.thirdList, ignoreType);
                    result.Size = first.Size + second.Size + third.Size;
                    result.Count = first.Count + second.Count + third.Count;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Store and Apply both pass the owning collection and this item to OYX and return its
        /// result.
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
        /// files already marked with ignore type 2 change type but are not counted.
        /// </summary>
        private IgnoreResult ApplyIgnore(RubbishFileList list, AppIgnoreType ignoreType)
        {
            IgnoreResult result = new IgnoreResult();
            if(list.Count > 0)
            {
                // The selected totals change only by the files whose type changes.
                RubbishFileItem file;
                foreach(EMW emw in list)
                {
                    file = emw as RubbishFileItem;
                    if(file.IgnoreType != ignoreType)
                    {
                        if(file.IgnoreType != (AppIgnoreType)2)
                        {
                            if(ignoreType != (AppIgnoreType)1)
                            {
                                list.SelectedSize += file.Size;
                                list.SelectedCount += 1;
                            }
                            else
                            {
                                // Marking as ignored subtracts from the selection; the totals are
                                // clamped at zero so they never go negative.
                                list.SelectedSize -= file.Size;
                                list.SelectedCount -= 1;
                                if(list.SelectedSize < 0L)
                                {
                                    list.SelectedSize = 0L;
                                }
                                if(list.SelectedCount < 0)
                                {
                                    list.SelectedCount = 0;
                                }
                            }
                            result.Count++;
                            result.Size += file.Size;
                        }
                    }
                    if(file.IgnoreType != (AppIgnoreType)2)
                    {
                        file.IgnoreType = ignoreType;
                    }
                }
            }
            return result;
        }
        
        private long totalSize;
        private int totalCount;
        private AppRubbishCollection owner;

        private JVL device;
        private long selectedSize;
        private int selectedCount;
        private RubbishFileList firstList;
        private RubbishFileList secondList;
        private RubbishFileList thirdList;

    }
}
