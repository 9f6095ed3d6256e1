/*
 * A list of rubbish file entries for one category that also carries total and selected counts and
 * sizes and an ignore type. None of these values is computed from the entries here: callers set
 * them, and ApplyIgnore in AppRubbishItem adjusts the selected pair file by file.
 */
using System.Collections.Generic;
using ZALRELIN.Device;
using System.Diagnostics;

namespace A
{
    public class RubbishFileList : List<EMW>, YMW
    {
        public long TotalFileSize
        {
            get { return totalFileSize; }
            set  { totalFileSize = value; }
        }
        public int TotalCounts
        {
            get { return totalCounts; }
            set{  totalCounts = value; }
        }

        public int SelectedCount
        {
            get { return selectedCount; }
            set{ selectedCount = value; }
        }

        public long SelectedSize
        {
            get { return selectedSize; }
            set{ selectedSize = value; }
        }

        /// <summary>
        /// Returns the first entry whose DL passes UEX.I against path, or null when nothing matches
        /// or the list is empty.
        /// </summary>
        public EMW FindByPath(string path)
        {
            EMW emw;
            foreach (EMW current in this)
            {
                emw = (EMW)current;
                if (UEX.I(emw.DL, path))
                {
                    return emw;
                }
            }
            return null;
        }

        public AppIgnoreType IgnoreType
        {
            get
            {
                return this.ignoreType;
            }
            set
            {
                this.ignoreType = value;
            }
        }

        private AppIgnoreType ignoreType;
        private int selectedCount;
        private long selectedSize;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long totalFileSize;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int totalCounts;
    }
}
