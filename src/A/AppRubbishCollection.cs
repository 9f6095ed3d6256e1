/*
 * Holds the per-app rubbish entries of a scan as a list and finds one by identifier. It also
 * carries collection-wide total and selected byte counts, which callers set; nothing here sums
 * them from the items.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace A
{
    public class AppRubbishCollection : List<GMW>, ZMW
    {
        public GMW FindByIdentifier(string identifier)
        {
            foreach(GMW gmw in this)
            {
                // Every element is expected to be an AppRubbishItem. The first one that passes
                // UEX.I against identifier is returned, or null if none does.
                AppRubbishItem item = gmw as AppRubbishItem;
                if(UEX.I(item.Indentifier, identifier))
                {
                    return item;
                }
            }
            return null;
        }

        public long TotalSize
        {
            get
            {
                return this.totalSize;
            }
            set
            {
                this.totalSize = value;
            }
        }

        public long SelectedSize
        {
            get
            {
                return this.selectedSize;
            }
            set
            {
                this.selectedSize = value;
            }
        }

        private long totalSize;
        private long selectedSize;
    }
}
