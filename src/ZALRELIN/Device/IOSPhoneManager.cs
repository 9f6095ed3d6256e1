namespace ZALRELIN.Device
{
    /// <summary>
    /// Called after backup files are written, with the backup path; the meaning of the int result
    /// is not defined here.
    /// </summary>
    public delegate int WhenBackupFiles(string BackupFilepath);

    /// <summary>
    /// iOS 手机管理类
    /// </summary>
    public interface IiOSManagers
    {
        /// <summary>
        /// 获取iTunes备份恢复管理类
        /// </summary>
        IiTunes ITunesManager { get; }
        /// <summary>
        /// 获取iOS清理垃圾管理器
        /// </summary>
        IRubbishCleanManager CleanManager { get; }
        /// <summary>
        /// 获取图片压缩器
        /// </summary>
        IImageCompressManager CompressManager { get; }
        /// <summary>
        /// 获取应用卸载管理器
        /// </summary>
        IAppUninstallManager AppUninstallManager { get; }
    }
    /// <summary>
    /// 备份类型
    /// </summary>
    public enum BackupType
    {
        /// <summary>
        /// 随机路径备份
        /// </summary>
        RandomPathBackup = 0,
        /// <summary>
        /// 指定路径备份
        /// </summary>
        SpecialPathBackup,
        /// <summary>
        /// iTunes 默认路径
        /// </summary>
        ItunesPathBackup
    }

    /// <summary>
    /// iTunes备份恢复管理器
    /// </summary>
    public interface IiTunes
    {
        /// <summary>
        /// 备份手机中的个人信息到默认路径
        /// </summary>
        /// <param name="completed">完成事件</param>
        /// <param name="backupFolder">备份目录</param>
        IAsyncTask ItunesBackup(SyncCompletedHandler completed, string backupFolder);

        /// <summary>
        /// 备份文件
        /// </summary>
        /// <param name="completed">完成事件</param>
        /// <param name="backupFolder">备份目录</param>
        /// <param name="backupNotice">备份文件之后的处理方法</param>
        /// <param name="backupfiles">文件集</param>
        /// <param name="bstop">是否停止连接手机</param>
        /// <returns>异步任务</returns>
        IAsyncTask ItunesBackup(SyncCompletedHandler completed, string backupFolder, WhenBackupFiles backupNotice, string[] backupfiles, object userState, bool bstop = true, bool bBackupAttach = true);
        
        /// <summary>
        /// 备份文件夹,将文件夹拷贝到备份目录
        /// </summary>
        /// <param name="completed">完成事件</param>
        /// <param name="backupFolder">备份目录</param>
        /// <param name="isDeleteFiles">是否删除已找到的文件</param>
        /// <param name="findfiles">需要考虑的文件[如果需要全部备份，则传入new string[]{""}]</param>
        AsyncTask BackupAndCopyFiles(SyncCompletedHandler completed, string backupFolder, bool isDeleteFiles, string[] findfiles, object userState);

        /// <summary>
        /// 从备份文件夹中恢复文件
        /// </summary>
        /// <param name="completed">完成事件</param>
        /// <param name="restoreFolder">备份文件夹</param>
        /// <param name="Password">密码</param>
        /// <returns>异步任务</returns>
        IAsyncTask ItunesRestore(SyncCompletedHandler completed, string restoreFolder, string Password);

        /// <summary>
        /// 检查备份是否加密
        /// </summary>
        /// <param name="completed">完成事件</param>
        /// <param name="userState">用户状态</param>
        /// <returns>返回0代表备份未加密，返回1代表备份已加密</returns>
        int CheckEncryBeforeBackup(SyncCompletedHandler completed, object userState);

        /// <summary>
        /// 检查备份是否加密
        /// </summary>
        /// <param name="backupFolder">需要检查的备份文件夹</param>
        bool IsEncryAfterBackup(string backupFolder);
        /// <summary>
        /// 删除所有备份文件夹旗下所有文件
        /// </summary>
        void DeleteAllBackupFiles();
        /// <summary>
        /// 获取备份文件夹
        /// </summary>
        string GetBackupFolder(BackupType backupType);
    }
}
