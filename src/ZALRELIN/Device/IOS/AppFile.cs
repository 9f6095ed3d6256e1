/*
 * Plain data holders for cleaning: AppFile pairs a file name with its AFC file type and a clean
 * type, and IgnoreApp pairs an app identifier and path with a file type and an ignore type. Both
 * default constructors start from empty strings and S_IFREG as the file type.
 */
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 需要清理的APP文件
    /// </summary>
    class AppFile
    {
        public string Filename;
        public AFCFileType Filetype;
        public CleanType Cleantype;

        public AppFile(string name, AFCFileType type, CleanType ctype)
        {
            Cleantype = ctype;
            Filename = name;
            Filetype = type;
        }

        /// <summary>
        /// The default clean type is AppNeed, so an AppFile built this way counts as needing
        /// cleaning.
        /// </summary>
        public AppFile()
        {
            Filename = string.Empty;
            Filetype = AFCFileType.S_IFREG;
            Cleantype = CleanType.AppNeed;
        }
    }

    /// <summary>
    /// 不需要清理的APP
    /// </summary>
    class IgnoreApp
    {
        /// <summary>
        /// 软件的Identifier,可以再itune_sync/ApplicationSDK/IPodLib/Days28/ AppFileManRestrictedList.plist查看
        /// </summary>
        public string Indentifier;

        /// <summary>
        /// 需要忽略的路径,可以再itune_sync/ApplicationSDK/IPodLib/Days28/ AppFileManRestrictedList.plist查看
        /// </summary>
        public string IgnorePath;

        /// <summary>
        /// 需要忽略的文件类型
        /// </summary>
        public AFCFileType Filetype;

        /// <summary>
        /// 忽略的类型 ，目前仅仅支持两种类型
        /// </summary>
        public AppIgnoreType Ignoretype;

        /// <summary>
        /// Starts with AppIgnoreNone as the ignore type.
        /// </summary>
        public IgnoreApp()
        {
            Indentifier = string.Empty;
            IgnorePath = string.Empty;
            Filetype = AFCFileType.S_IFREG;
            Ignoretype = AppIgnoreType.AppIgnoreNone;
        }
    }
}
