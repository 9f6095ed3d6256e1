/*
 * Describes one rubbish file found on a device: name, path, byte size, category and ignore type,
 * each exposed as a plain get/set property. The constructor sets the strings to empty rather than
 * null and both enums to their default value, so a new item is readable without null checks.
 */
using ZALRELIN.Device;

namespace A
{
    public class RubbishFileItem : EMW
    {
        public RubbishFileItem()
        {
            this.path = string.Empty;
            this.size = 0L;
            this.name = string.Empty;
            this.fileType = default(RubbishFileType);
            this.ignoreType = default(AppIgnoreType);
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public long Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size = value;
            }
        }

        public string Path
        {
            get
            {
                return this.path;
            }
            set
            {
                this.path = value;
            }
        }

        public RubbishFileType FileType
        {
            get
            {
                return this.fileType;
            }
            set
            {
                this.fileType = value;
            }
        }

        /// <summary>
        /// ApplyIgnore in AppRubbishItem compares and rewrites this value to move the file into or
        /// out of its list's selected totals, and it never overwrites System.
        /// </summary>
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

        private string name;
        private long size;
        private string path;
        private RubbishFileType fileType;
        private AppIgnoreType ignoreType;
    }
}
