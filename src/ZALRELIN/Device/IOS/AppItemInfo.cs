using System;
using System.Drawing;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    public class AppItemInfo : IAppItem
    {
        /// <summary>
        /// Every string starts empty and every size starts at zero, so readers never see null text.
        /// LastUseTime is DateTime.MinValue until it is set. Icon is left null and must be checked
        /// before drawing.
        /// </summary>
        public AppItemInfo()
        {
            DisplayName = string.Empty;
            Indentifier = string.Empty;
            Path = string.Empty;
            Type = AppUser.User;
            Ignortype = AppIgnoreType.AppIgnoreNone;
            LastUseTime = new DateTime();

            // Sizes are in bytes. AppSize is the size of the app and DataSize is the data and
            // cache it holds, so the total footprint is the sum of the two.
            AppSize = 0;
            DataSize = 0;
            Version = string.Empty;
            InstallTime = string.Empty;
        }
        /// <summary>
        /// app显示的名字
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// app的Indentifier：com.viewpagerindicator.sample.samplePha
        /// </summary>
        public string Indentifier { get; set; }

        /// <summary>
        /// app的路径：/private/var/mobile/Applications/28B836B6-2E89-1504-BF94-317A43540686
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// app的图标
        /// </summary>
        public Bitmap Icon { get; set; }

        /// <summary>
        /// app最近使用时间
        /// </summary>
        public DateTime LastUseTime { get; set; }

        /// <summary>
        /// app的大小
        /// </summary>
        public long AppSize { get; set; }

        /// <summary>
        /// app占用的磁盘空间，缓存等
        /// </summary>
        public long DataSize;

        /// <summary>
        /// app的版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 应用的类型：System ,User
        /// </summary>
        public AppUser Type;

        /// <summary>
        /// 该应用程序是否被忽略,目前仅仅支持两种类型忽略类型 相册 iTunes同步
        /// </summary>
        public AppIgnoreType Ignortype;

        /// <summary>
        /// app安装时间
        /// </summary>
        public string InstallTime { get; set; }
    }
}
