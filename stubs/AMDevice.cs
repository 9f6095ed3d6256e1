// Stand-in for the device object of Apple's device library: one folder on disk plays one phone.
// Device.plist at its root holds the phone's facts; Media/ is the AFC media root, CrashReports/
// the crash-report service, Applications/<bundle id>/ an installed app (Info.plist and its data
// Container/), and every other root folder whose name ends in "Domain" a backup domain.
using System;
using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;

namespace ZALRELIN.Device.IOS.Protocols
{
    public class DeviceInfo
    {
        private NSDictionary facts;

        internal DeviceInfo(NSDictionary facts)
        {
            this.facts = facts;
        }

        public string this[string key]
        {
            get { return facts.ContainsKey(key) ? facts[key].ToString() : string.Empty; }
        }

        public Version ProductVersion
        {
            get { return new Version(this["ProductVersion"]); }
        }

        public string DeviceName
        {
            get { return this["DeviceName"]; }
        }

        public string SerialNumber
        {
            get { return this["SerialNumber"]; }
        }

        /// <summary>Whether the phone encrypts its backups.</summary>
        public bool WillEncrypt
        {
            get { return facts.ContainsKey("WillEncrypt") && ((NSNumber)facts["WillEncrypt"]).ToBool(); }
        }
    }

    public class AMDevice
    {
        public AMDevice(string folder)
        {
            Folder = Path.GetFullPath(folder);
            if (!File.Exists(Path.Combine(Folder, "Device.plist")))
            {
                throw new FileNotFoundException("No phone at " + Folder);
            }
        }

        public string Folder { get; private set; }

        /// <summary>The phone's facts as they are now.</summary>
        public DeviceInfo Info
        {
            get { return new DeviceInfo((NSDictionary)PropertyListParser.Parse(Path.Combine(Folder, "Device.plist"))); }
        }

        public string UDID
        {
            get { return Info["UniqueDeviceID"]; }
        }

        public AFCFileService FileService
        {
            get { return new AFCFileService(Path.Combine(Folder, "Media")); }
        }

        private string AppFolder(string identifier)
        {
            return Path.Combine(Folder, "Applications", identifier);
        }

        /// <summary>
        /// The installation proxy's answer: one dictionary per installed app, its Info.plist with
        /// the container path and the container's size added.
        /// </summary>
        public List<NSDictionary> BrowseApplications()
        {
            List<NSDictionary> apps = new List<NSDictionary>();
            string dir = Path.Combine(Folder, "Applications");
            if (!Directory.Exists(dir))
            {
                return apps;
            }
            string[] folders = Directory.GetDirectories(dir);
            Array.Sort(folders, StringComparer.Ordinal);
            foreach (string folder in folders)
            {
                string info = Path.Combine(folder, "Info.plist");
                if (!File.Exists(info))
                {
                    continue;
                }
                NSDictionary app = (NSDictionary)PropertyListParser.Parse(info);
                string id = Path.GetFileName(folder);
                app["CFBundleIdentifier"] = new NSString(id);
                app["Container"] = new NSString("/private/var/mobile/Containers/Data/Application/" + id);
                long dynamicSize = 0;
                string container = Path.Combine(folder, "Container");
                if (Directory.Exists(container))
                {
                    foreach (string file in Directory.GetFiles(container, "*", SearchOption.AllDirectories))
                    {
                        dynamicSize += new FileInfo(file).Length;
                    }
                }
                app["DynamicDiskUsage"] = new NSNumber(dynamicSize);
                apps.Add(app);
            }
            return apps;
        }

        /// <summary>The house-arrest service: AFC over an app's data container, null when the app is not installed.</summary>
        public AFCFileService GetAppContainer(string identifier)
        {
            string folder = AppFolder(identifier);
            return Directory.Exists(folder) ? new AFCFileService(Path.Combine(folder, "Container")) : null;
        }

        /// <summary>Removes the app, its entry and its container; false when it is not installed.</summary>
        public bool UninstallApplication(string identifier)
        {
            string folder = AppFolder(identifier);
            if (string.IsNullOrEmpty(identifier) || !Directory.Exists(folder))
            {
                return false;
            }
            Directory.Delete(folder, true);
            return true;
        }
    }
}
