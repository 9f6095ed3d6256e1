/*
 * Describes one ignore rule: an app identifier, a path, the kind of entry that path is, and an
 * ignore type, with empty or None defaults.
 */
namespace A
{
    class IgnoreApp
    {
        public string Identifier;
        public string IgnorePath;
        public MVL FileType;
        public ZALRELIN.Device.AppIgnoreType IgnoreType;
        public IgnoreApp()
        {
            this.Identifier = string.Empty;
            this.IgnorePath = string.Empty;
            this.FileType = MVL.File;
            this.IgnoreType = ZALRELIN.Device.AppIgnoreType.None;
        }
    }
}
