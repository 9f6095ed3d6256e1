/*
 * Holds the details of one installed app: display name, identifier, path, icon, owner type, ignore
 * type, last-use time, app and data sizes, version and install time. It inherits from QMW. The
 * constructor gives every member except Icon a starting value, so callers can read strings, sizes
 * and the last-use time without null checks until a real value is assigned.
 */
using System;
using System.Drawing;
using System.Diagnostics;

namespace A
{
    /// <summary>
    /// Text members hold plain strings and are not checked. Sizes are longs and start at zero.
    /// </summary>
    public class AppItemInfo : QMW
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]private string displayName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]private string identifier;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]private string path;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]private Bitmap icon;
        public AppUser Type;
        public ZALRELIN.Device.AppIgnoreType IgnoreType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]private DateTime lastUseTime;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]private long appSize;
        /// <summary>
        /// DataSize is a plain public field, unlike AppSize, so it has no accessor and starts at 0
        /// from the constructor.
        /// </summary>
        public long DataSize;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]private string version;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]private string installTime;
        /// <summary>
        /// Strings start empty rather than null. Type starts as AppUser.User and IgnoreType as
        /// None, so a new item counts as a user app that is not ignored.
        /// </summary>
        public AppItemInfo()
        {
            this.DisplayName = string.Empty;
            this.Indentifier = string.Empty;
            this.Path = string.Empty;
            this.Type = AppUser.User;
            this.IgnoreType = ZALRELIN.Device.AppIgnoreType.None;
            // DateTime.MinValue stands in for a last-use time that is not yet known; callers
            // comparing times should treat it as unset.
            this.LastUseTime = DateTime.MinValue;
            this.AppSize = 0L;
            this.DataSize = 0L;
            this.Version = string.Empty;
            this.InstallTime = string.Empty;
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            set
            {
                this.displayName = value;
            }
        }
        /// <summary>
        /// Reads and writes the identifier field; the property keeps its spelling as declared.
        /// </summary>
        public string Indentifier
        {
            get
            {
                return this.identifier;
            }
            set
            {
                this.identifier = value;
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
        /// <summary>
        /// Icon is the only reference member the constructor leaves unset, so it is null until a
        /// bitmap is assigned.
        /// </summary>
        public Bitmap Icon
        {
            get
            {
                return this.icon;
            }
            set
            {
                this.icon = value;
            }
        }
        public DateTime LastUseTime
        {
            get
            {
                return this.lastUseTime;
            }
            set
            {
                this.lastUseTime = value;
            }
        }
        public long AppSize
        {
            get
            {
                return this.appSize;
            }
            set
            {
                this.appSize = value;
            }
        }

        public string Version
        {
            get
            {
                return this.version;
            }
            set
            {
                this.version = value;
            }
        }

        /// <summary>
        /// The install time is kept as a string, not a DateTime, and starts empty, so callers
        /// cannot compare or sort it as a date without parsing it.
        /// </summary>
        public string InstallTime
        {
            get
            {
                return this.installTime;
            }
            set
            {
                this.installTime = value;
            }
        }
    }
}
