// Stand-in for the phone's backup service (mobilebackup2): a backup writes the phone's domain
// files into <folder>/<UDID>/ under their backup names, with Info.plist and Manifest.plist; a
// restore copies them back, and refuses a wrong password when the backup is encrypted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Claunia.PropertyList;

namespace ZALRELIN.Device.IOS.Protocols
{
    public class MobileBackup2Service
    {
        public const int PasswordError = -0x1f;
        public const int NoBackupExists = -0x20;

        private AMDevice device;

        public MobileBackup2Service(AMDevice device)
        {
            this.device = device;
        }

        private static string Hex(byte[] hash)
        {
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>The domain of each backed-up root folder: Media/ is MediaDomain, *Domain folders their own.</summary>
        private Dictionary<string, string> Domains()
        {
            Dictionary<string, string> domains = new Dictionary<string, string>();
            foreach (string dir in Directory.GetDirectories(device.Folder))
            {
                string name = Path.GetFileName(dir);
                if (name == "Media")
                {
                    domains["MediaDomain"] = dir;
                }
                else if (name.EndsWith("Domain"))
                {
                    domains[name] = dir;
                }
            }
            return domains;
        }

        public int Backup(string folder, Action<int> progress, Func<bool> cancelled)
        {
            string target = Path.Combine(folder, device.UDID);
            Directory.CreateDirectory(target);
            NSDictionary info = new NSDictionary();
            info["Device Name"] = new NSString(device.Info.DeviceName);
            info["Product Version"] = new NSString(device.Info.ProductVersion.ToString());
            info["Serial Number"] = new NSString(device.Info.SerialNumber);
            info["Unique Identifier"] = new NSString(device.UDID);
            info["Last Backup Date"] = new NSDate(DateTime.Now);
            PropertyListParser.SaveAsXml(info, new FileInfo(Path.Combine(target, "Info.plist")));

            List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
            foreach (KeyValuePair<string, string> domain in Domains())
            {
                foreach (string file in Directory.GetFiles(domain.Value, "*", SearchOption.AllDirectories))
                {
                    files.Add(new KeyValuePair<string, string>(domain.Key, Path.GetRelativePath(domain.Value, file).Replace('\\', '/')));
                }
            }
            NSDictionary record = new NSDictionary();
            Dictionary<string, string> domains = Domains();
            // Files are copied flat into <folder>/<UDID>/ under their hashed names and listed in
            // Manifest.plist. Real backups from iOS 10 on put each file in a subfolder named by
            // the first two hex characters of that name and list the files in Manifest.db.
            for (int i = 0; i < files.Count && !cancelled(); i++)
            {
                string name = Hex(SHA1.HashData(Encoding.UTF8.GetBytes(files[i].Key + "-" + files[i].Value)));
                File.Copy(Path.Combine(domains[files[i].Key], files[i].Value), Path.Combine(target, name), true);
                NSDictionary entry = new NSDictionary();
                entry["Domain"] = new NSString(files[i].Key);
                entry["RelativePath"] = new NSString(files[i].Value);
                record[name] = entry;
                progress((i + 1) * 100 / files.Count);
            }
            NSDictionary manifest = new NSDictionary();
            manifest["IsEncrypted"] = new NSNumber(device.Info.WillEncrypt);
            if (device.Info.WillEncrypt)
            {
                // Encryption in this stub is only a flag and a SHA-256 hex of the password, with
                // every file copied in the clear. A real encrypted backup stores encrypted file
                // contents and a binary keybag.
                manifest["BackupKeyBag"] = new NSString(Hex(SHA256.HashData(Encoding.UTF8.GetBytes(device.Info["BackupPassword"]))));
            }
            manifest["Files"] = record;
            PropertyListParser.SaveAsXml(manifest, new FileInfo(Path.Combine(target, "Manifest.plist")));
            return 0;
        }

        public int Restore(string folder, string password, Action<int> progress, Func<bool> cancelled)
        {
            string source = Path.Combine(folder, device.UDID);
            if (!File.Exists(Path.Combine(source, "Manifest.plist")))
            {
                source = folder;
            }
            string manifestFile = Path.Combine(source, "Manifest.plist");
            if (!File.Exists(manifestFile))
            {
                return NoBackupExists;
            }
            NSDictionary manifest = (NSDictionary)PropertyListParser.Parse(manifestFile);
            if (((NSNumber)manifest["IsEncrypted"]).ToBool()
                && manifest["BackupKeyBag"].ToString() != Hex(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty))))
            {
                return PasswordError;
            }
            NSDictionary record = (NSDictionary)manifest["Files"];
            int done = 0;
            foreach (KeyValuePair<string, NSObject> entry in record)
            {
                if (cancelled())
                {
                    break;
                }
                NSDictionary file = (NSDictionary)entry.Value;
                string domain = file["Domain"].ToString();
                string local = Path.Combine(device.Folder, domain == "MediaDomain" ? "Media" : domain, file["RelativePath"].ToString());
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                File.Copy(Path.Combine(source, entry.Key), local, true);
                progress(++done * 100 / record.Count);
            }
            return 0;
        }
    }
}
