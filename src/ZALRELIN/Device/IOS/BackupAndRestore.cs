using System.IO;
using System.Linq;
using System.Text;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Local working folders and backup file names.
    /// </summary>
    static class BackupAndRestore
    {
        /// <summary>
        /// Where the cleaners copy the phone's databases to work on them.
        /// </summary>
        public static string GetCleanDir()
        {
            return Path.Combine(Path.GetTempPath(), "ZALRELIN_CLEAN");
        }

        /// <summary>
        /// The root of the fixed disk with the most free space.
        /// </summary>
        public static string GetMaxDisk()
        {
            return DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed)
                .OrderByDescending(d => d.AvailableFreeSpace).First().RootDirectory.FullName;
        }

        /// <summary>
        /// A file's name in an iTunes backup: the SHA-1 of "domain-relativePath".
        /// </summary>
        public static string GetBackupFileName(string domain, string relativePath)
        {
            return HashHelper.ComputeSHA1(domain + "-" + relativePath, Encoding.UTF8, true);
        }
    }
}
