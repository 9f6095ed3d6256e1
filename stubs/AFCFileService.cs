// Stand-in for the AFC file service of Apple's device library: works on the files of one folder
// of the phone folder (Media/ for the media root). Device paths such as /DCIM/.THMB map below it.
using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device.IOS.Protocols
{
    public enum AFCFileType
    {
        S_IFREG,
        S_IFDIR
    }

    public enum AFCFileMode
    {
        Read,
        Write
    }

    public class AFCFileInfo
    {
        public string Name;
        public long Length;
        public AFCFileType Type;
        public DateTime ModifyTime;
    }

    public class AFCFileService
    {
        protected string root;

        public AFCFileService(string root)
        {
            this.root = root;
        }

        protected string Local(string devicePath)
        {
            return Path.Combine(root, (devicePath ?? string.Empty).TrimStart('/'));
        }

        /// <summary>Names in a folder, without "." and ".."; empty when the folder is missing.</summary>
        public List<string> ReadDirectory(string devicePath)
        {
            List<string> names = new List<string>();
            string dir = Local(devicePath);
            if (Directory.Exists(dir))
            {
                foreach (string entry in Directory.GetFileSystemEntries(dir))
                {
                    names.Add(Path.GetFileName(entry));
                }
                // This stub sorts the names in ordinal order, whereas AFC returns them in the
                // phone's directory order without sorting.
                names.Sort(StringComparer.Ordinal);
            }
            return names;
        }

        /// <summary>Null when nothing stands at the path.</summary>
        public AFCFileInfo GetFileInfo(string devicePath)
        {
            string local = Local(devicePath);
            if (File.Exists(local))
            {
                FileInfo fi = new FileInfo(local);
                return new AFCFileInfo { Name = fi.Name, Length = fi.Length, Type = AFCFileType.S_IFREG, ModifyTime = fi.LastWriteTime };
            }
            if (Directory.Exists(local))
            {
                DirectoryInfo di = new DirectoryInfo(local);
                return new AFCFileInfo { Name = di.Name, Length = 0, Type = AFCFileType.S_IFDIR, ModifyTime = di.LastWriteTime };
            }
            return null;
        }

        public Stream Open(string devicePath, AFCFileMode mode)
        {
            string local = Local(devicePath);
            if (mode == AFCFileMode.Read)
            {
                return new FileStream(local, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            return new FileStream(local, FileMode.Create, FileAccess.Write);
        }

        /// <summary>Removes a file or an empty folder, as AFC does.</summary>
        public bool DeleteFile(string devicePath)
        {
            string local = Local(devicePath);
            try
            {
                if (File.Exists(local))
                {
                    File.Delete(local);
                    return true;
                }
                if (Directory.Exists(local) && Directory.GetFileSystemEntries(local).Length == 0)
                {
                    Directory.Delete(local);
                    return true;
                }
            }
            catch (IOException)
            {
            }
            return false;
        }

        public bool DeleteDirectory(string devicePath)
        {
            string local = Local(devicePath);
            if (!Directory.Exists(local))
            {
                return false;
            }
            Directory.Delete(local, true);
            return true;
        }

        public bool CreateDirectory(string devicePath)
        {
            Directory.CreateDirectory(Local(devicePath));
            return true;
        }
    }

    /// <summary>
    /// Stand-in for the phone's crash-report copy service: an AFC service over CrashReports/.
    /// </summary>
    public class CrashReportCopyMobileService : AFCFileService, IDisposable
    {
        public CrashReportCopyMobileService(AMDevice device)
            : base(Path.Combine(device.Folder, "CrashReports"))
        {
        }

        public bool Start()
        {
            return Directory.Exists(root);
        }

        public void Dispose()
        {
        }
    }
}
