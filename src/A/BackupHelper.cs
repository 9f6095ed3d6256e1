/*
 * Provides helpers around a device backup folder: a free-space query, an encryption check that
 * reads Manifest.plist, a background file watcher, static path builders under the system drive
 * root, an INI-style info file writer and a SHA1 hex helper. WatchBackupFiles stores the patterns
 * and the action, then starts a background thread running WatchFiles. That thread polls every
 * second until each pattern has matched once or the cancel flag is set. It then polls a second
 * list of names that ITJ produces, and always ends in CleanupFinish. dstPath must be set before
 * WatchBackupFiles is called, because the worker reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using ZALRELIN;
using System.Data.SqlClient;

using System.Data;

namespace A
{
    /// <summary>
    /// Watches a backup on a background thread for files that match a list of name patterns and
    /// hands each to an action, and reports device free space and whether a backup is encrypted.
    /// </summary>
    internal class BackupHelper
    {
        private string psDeviceID;
		private int piBackupSpace;
        private NYF device;
        private bool pbIsComplete = false;
        private WhenBackupFiles threadAction;
        private bool pbFinishChecking = false;
        private bool pbIsCancel = false;
        public string dstPath;
        public BackupHelper(NYF device)
        {
            // The list must exist before WatchBackupFiles clears and refills it, because the worker
            // thread reads it.
            watchedFiles = new List<string>();

            this.device = device;
			// Captured once at construction, so a later change to device.VC.I is not reflected
			// here.
			this.psDeviceID = device.VC.I;
			this.piBackupSpace = 0;
            dstPath = string.Empty;
        }

        private List<string> watchedFiles;

        /// <summary>
        /// Returns whatever QUK.I derives from the YRJ.AB answer, or -1 when the query throws. A
        /// result of 0 is returned without being logged.
        /// </summary>
        public int GetDiskFreeSpace()
        {
            int result = 0;
            try
            {
                AGK result1 = YRJ.AB(device.VC, null, string.Empty);
                result = QUK.I(result1, -1);
            }
            catch (Exception ex)
            {
                VPK.I("Method:GetDiskFreeSpace; " + " Exception:" + ex.Message, UPK.l_Tool);
                result = -1;
            }

            if (result != 0)
            {

                VPK.I("DiskFreeSpace:" + result.ToString(), UPK.l_Tool);
            }
            return result;
        }

        /// <summary>
        /// Reads the whole Manifest.plist into memory and converts it through VQK.I to XML text. It
        /// answers true only when the IsEncrypted key is followed closely by &lt;true/&gt;. A
        /// missing file, a missing key or any read error gives false.
        /// </summary>
        public bool IsEncrypted(string dstPath)
        {
            bool bResult = false;
            try
            {
                string MainBackupPath = Path.Combine(dstPath, "Manifest.plist");
                if (!File.Exists(MainBackupPath))
                {
                    VPK.I("Can't detect passcode by(Manifest.plist), no file.", UPK.l_Tool);
                    return false;
                }
                FileInfo moFileInfo = new FileInfo(MainBackupPath);
                long manifestFileLen = moFileInfo.Length;
                FileStream mainFs = new FileStream(MainBackupPath, FileMode.Open);
                if (mainFs == null)
                {
                    return false;
                }
                byte[] srcBuffer = new byte[(int)manifestFileLen];
                int readedLen = mainFs.Read(srcBuffer, 0, (int)manifestFileLen);
                mainFs.Close();

                byte[] dstbuffer = VQK.I(srcBuffer).I(XQK.Xml);

                // Encoding.Default is the system code page. NUL, newline and bell characters are
                // stripped so the key and its value sit next to each other for the index search
                // below.
                string Data = Encoding.Default.GetString(dstbuffer);
                Data = Data.Replace("\0", string.Empty).Replace("\n", string.Empty).Replace("\a", string.Empty);
                string sBegin = "<key>IsEncrypted</key>";
                string sEnd = "</dict>";
                string strResult = string.Empty;

                int nBegin = Data.IndexOf(sBegin);
                // The key "<key>IsEncrypted</key>" is 22 characters long. If the key sits at 100
                // with "</dict>" at 129, nEnd is 129 - 22 = 107 and the gap is 7, which passes. A
                // missing key makes nBegin -1, so this IndexOf call throws and the catch returns
                // false.
                int nEnd = Data.IndexOf(sEnd, nBegin) - sBegin.Length;
                // The gap is under 10 only when a short value sits between the key and the end of
                // the dict; that value must be true, since false is short too.
                if (nEnd > 0 && nBegin > 0 && (nEnd - nBegin) < 10 && Data.Substring(nBegin + sBegin.Length).TrimStart().StartsWith("<true/>"))
                {
                    bResult = true;
                }

            }
            catch (Exception ex)
            {
                VPK.I("IsLockDown exception" + " Exception:" + ex.Message, UPK.l_Tool);
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// A thread starts only for a non-empty list. Otherwise the list is just cleared and
        /// nothing is watched. The return value is always 0.
        /// </summary>
        private int WatchBackupFiles(string[] list, WhenBackupFiles action, bool need_msg = true)
        {
            watchedFiles.Clear();

			if (null != list && list.Length > 0)
			{
				this.watchedFiles.AddRange(list);
                this.threadAction = action;
                Thread ReadThread = new System.Threading.Thread(new ThreadStart(WatchFiles));
                ReadThread.IsBackground = true;
                ReadThread.Start();
			}
            return 0;
        }

        /// <summary>
        /// Runs on the worker thread. It hands the first file that matches each pattern under the
        /// device's folder inside dstPath to the action. An empty dstPath skips the deletion, but CleanupFinish
        /// still runs.
        /// </summary>
        private void WatchFiles()
        {
            // The destination is created here, so the existence check below only fails if creation
            // did not take effect.
            if (!string.IsNullOrEmpty(this.dstPath) && !Directory.Exists(this.dstPath))
            {
                Directory.CreateDirectory(this.dstPath);
            }

            if (!string.IsNullOrEmpty(this.dstPath) && Directory.Exists(this.dstPath) && watchedFiles.Count > 0)
            {
                //calculate size of backup contents.
                string strPath = this.dstPath;
                // The search root is the device folder under dstPath, unless dstPath already names
                // it, compared case-insensitively. For example, "D:\B" with NHB "abc" becomes
                // "D:\B\abc", while "D:\B\ABC" is used unchanged.
                if (!dstPath.ToLower().Contains(device.SC.NHB.ToLower()))
                {
                    strPath = System.IO.Path.Combine(this.dstPath, device.SC.NHB);
                }

                List<string> attachmentFiles = new List<string>();

                int DeleteAppCount = watchedFiles.Count;

                // patterns is a fixed copy, so removing matched entries from watchedFiles does not
                // disturb the foreach. Every pass still searches all of the original patterns.
                string[] patterns = watchedFiles.ToArray();
                try
                {
                    while (watchedFiles.Count > 0 && !pbIsCancel)
                    {
                        foreach (string tmp in patterns)
                        {

                            // Only the first match per pattern is handed to the action. If strPath
                            // does not exist, this throws, the catch logs it, pbIsComplete stays
                            // false and CleanupFinish still runs.
                            string[] filesExt = Directory.GetFiles(strPath, tmp, SearchOption.AllDirectories);
                            if (null != filesExt && filesExt.Length > 0)
                            {
                                threadAction(filesExt[0]);
                                // When the matched path contains this fixed name, ITJ reads that
                                // file using the device's major OS version. The names it returns
                                // become the patterns for the second phase, and a later match
                                // replaces the list.
                                if (filesExt[0].ToLower().Contains("eba8e0f81eaed63c51285b5ffc20794fa7d19315"))
                                {
                                    ITJ smsReader = new ITJ();
                                    attachmentFiles = smsReader.I(device.SC.IU.Major, filesExt[0]);
                                }
                                if (watchedFiles.Contains(tmp))
                                {
                                    watchedFiles.Remove(tmp);
                                }
                            }
                        }

                        // The loop has no timeout. It ends only when every pattern has matched or
                        // the cancel flag is set.
                        Thread.Sleep(1000);
                    }
                    // The second phase polls the same way over the names from ITJ, removing each
                    // one once it has been found.
                    if (attachmentFiles.Count > 0)
                    {
                        patterns = attachmentFiles.ToArray();
                        while (attachmentFiles.Count > 0 && !pbIsCancel)
                        {
                            foreach (string tmp in patterns)
                            {

                                string[] filesExt = Directory.GetFiles(strPath, tmp, SearchOption.AllDirectories);
                                if (null != filesExt && filesExt.Length > 0)
                                {
                                    threadAction(filesExt[0]);
                                    if (attachmentFiles.Contains(tmp))
                                    {
                                        attachmentFiles.Remove(tmp);
                                    }
                                }

                            }

                            Thread.Sleep(1000);
                        }
                    }


                    // Set only when both phases end without an exception, including when they end
                    // early through cancellation.
                    pbIsComplete = true;
                }
                catch (Exception ex)
                {

                    VPK.I("DeleteApps" + " Exception:" + ex.Message, UPK.l_Tool);

                }
            }

            CleanupFinish();
        }

        /// <summary>
        /// Sets pbFinishChecking and always returns true.
        /// </summary>
        public bool CleanupFinish()
        {
            pbFinishChecking = true;
            try
            {
            }
            catch (Exception ex)
            {
                VPK.I("CleanupFinish" + " Exception:" + ex.Message, UPK.l_Tool);
            }
            return true;
        }


        /// <summary>
        /// Builds a CUSTOM_BACKUPS folder at the root of the drive that holds the system directory.
        /// For example, "C:\Windows\system32" gives root "C:\" and the path "C:\CUSTOM_BACKUPS".
        /// The folder is created if missing, and an empty string is returned on any error.
        /// </summary>
        public static string GetBackupDstPath()
        {
            string depath = string.Empty;

            long dilen = 0;
            string rootPath = string.Empty;
            try
            {
                rootPath = new DirectoryInfo(Path.GetPathRoot(System.Environment.SystemDirectory)).Root.Name;

                // dilen is still 0 at this point, so the logged length is always 0.
                VPK.I("*******************C:\\ " + rootPath + "  Length:" + dilen.ToString(), UPK.l_Tool);

                depath = Path.Combine(rootPath, @"CUSTOM_BACKUPS");
                if (!Directory.Exists(depath))
                {
                    Directory.CreateDirectory(depath);
                }
            }
            catch (Exception ex)
            {
                VPK.I("GetBackupDstPath" + " Exception:" + ex.Message, UPK.l_Tool);
                depath = string.Empty;
            }

            return depath;
        }

        public static string GetNamesPath()
        {
            string depath = string.Empty;

            if (string.IsNullOrEmpty(depath))
            {
                // depath is always empty at this check, so the Names folder is always placed under
                // GetBackupDstPath(). If that returns an empty string, the result is the relative
                // path "Names", resolved against the current directory.
                depath = Path.Combine(GetBackupDstPath(), "Names");
            }

            if (!Directory.Exists(depath))
            {
                // Unlike GetBackupDstPath, a failure to create the folder is not caught here and
                // reaches the caller.
                Directory.CreateDirectory(depath);
            }

            return depath;
        }

        /// <summary>
        /// An existing file is left untouched and counts as success. Otherwise an INI-style text is
        /// built, with each section holding one Module= line taken from device.SC. It is written as
        /// UTF-8 without a byte order mark, and false is returned if the write fails.
        /// </summary>
        private bool CreateDefaultFile(string dstconfigFile)
        {
            if (File.Exists(dstconfigFile))
            {
                return true;
            }
            bool bRet = true;

            string _info = string.Empty;
            //generate info
            _info = _info + "[Application Info Infomation]\r\n";
            _info = _info + "; The information in this file is generated when user starting to backup.\r\n";
            _info = _info + "; This file is used for recode time and distinguish products.\r\n";
            _info = _info + "; Do not Copy this file or Edit this file.\r\n";

            _info = _info + "\r\n[Basic]\r\n";
            _info = _info + "Module=" + device.SC.UEB + "\r\n";

            _info = _info + "\r\n[Current Device]\r\n";
            _info = _info + "Module=" + device.SC.MBB + "\r\n";

            _info = _info + "\r\n[Current Host]\r\n";
            // Current Device and Current Host both take device.SC.MBB.
            _info = _info + "Module=" + device.SC.MBB + "\r\n";

            _info = _info + "\r\n[Current Guest]\r\n";
            // A fresh GUID is made on each file creation, with its dashes removed and upper-cased,
            // which gives 32 hex characters.
            string guid = System.Guid.NewGuid().ToString().Replace("-", "").ToUpper();
            _info = _info + "Module=" + guid + "\r\n";

            _info = _info + "\r\n[Current SIM CARD]\r\n";
            _info = _info + "Module=" + device.SC.IMEI + "\r\n";

            DateTime dateTime = System.DateTime.Now;
            // Local time, not UTC, formatted with a 24-hour clock.
            string timenow = String.Format("{0:yyyy-MM-dd HH:mm:ss}", dateTime);
            _info = _info + "\r\n[Last BackUP Time]\r\n";
            _info = _info + "Module=" + timenow + "\r\n";

            _info = _info + "\r\n[Target Device]\r\n";
            _info = _info + "Module=" + device.SC.XEB + "\r\n";

            _info = _info + "\r\n[iOS Version]\r\n";
            _info = _info + "Module=" + device.SC.OSVersion.ToString() + "\r\n";

            _info = _info + "\r\n[Serial number]\r\n";
            _info = _info + "Module=" + device.SC.SerialNumber + "\r\n";

            _info = _info + "\r\n[UDID]\r\n";
            _info = _info + "Module=" + device.SC.NHB + "\r\n";

            _info = _info + "\r\n[BackupGenerate]\r\n";
            _info = _info + "; This group contains the instructions for\r\n";
            _info = _info + "; the Backup application migration.\r\n";
            _info = _info + "Module=" + device.SC.NHB.ToUpper() + "\r\n";

            _info = _info + "\r\n[BasicInfo]\r\n";
            _info = _info + "; Below this comment 2 device information.\r\n";
            _info = _info + "; [C] vs [T]\r\n";
            _info = _info + "; If BasicInfo equal Current.Model stored to old... \r\n";

            try
            {
                using (FileStream fs = new FileStream(dstconfigFile, System.IO.FileMode.Create))
                {
                    byte[] FileBytes = System.Text.Encoding.UTF8.GetBytes(_info);
                    fs.Write(FileBytes, 0, FileBytes.Length);
                    fs.Close();
                }
            }
            catch (System.Exception ex)
            {
                VPK.I("CreateDefaultFile" + " Exception:" + ex.Message, UPK.l_Tool);
                bRet = false;
            }

            return bRet;
           
        }
        


        /// <summary>
        /// Hashes the UTF-8 bytes of txtInput and huis joined by "-", and returns 40 lowercase hex
        /// characters. For example, "a" and "b" hash "a-b". A null argument concatenates as empty,
        /// so (null, "b") hashes "-b". An empty string is returned if hashing throws.
        /// </summary>
        public static string HashCode(string txtInput, string huis)
        {
            try
            {
                string sInput = txtInput + "-" + huis;
                System.Security.Cryptography.SHA1CryptoServiceProvider sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                StringBuilder sb = new StringBuilder();
                byte[] data = System.Text.Encoding.UTF8.GetBytes(sInput);
                byte[] hashData = sha1.ComputeHash(data);
                for (int i = 0; i < hashData.Length; i++)
                {
                    sb.Append(hashData[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                VPK.I("生成SHA1加密串出错：" + ex.Message, UPK.l_Tool);
                return String.Empty;
            }
        }
    }
}
