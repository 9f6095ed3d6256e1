namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 应用所属用户类型
    /// </summary>
    public enum AppUser
    {
        /// <summary>
        /// 普通用户
        /// </summary>
        User = 0,
        /// <summary>
        /// 系统用户
        /// </summary>
        System = 1
    }
    /// <summary>
    /// 垃圾清理文件类型
    /// </summary>
    public enum CleanType
    {
        /// <summary>
        /// 保留
        /// </summary>
        AppNeed,
        /// <summary>
        /// 储存类(cookie)
        /// </summary>
        AppCookie,
        /// <summary>
        /// 缓存类
        /// </summary>
        AppCache,
        /// <summary>
        /// 临时文件
        /// </summary>
        AppTmp
    }
}
