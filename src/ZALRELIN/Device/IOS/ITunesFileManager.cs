/*
 * Backs up and restores one phone in the iTunes format. ItunesBackup, BackupAndCopyFiles and
 * ItunesRestore each build a task for device.BaseDevice, start it and return it;
 * CheckEncryBeforeBackup does the same but waits for its task's answer. A backup task runs the
 * MobileBackup2Service backup on its worker. Alongside it, a second thread polls the backup folder
 * for wanted file names and copies each hit to the top of the folder. When the messages database
 * is one of the hits, its attachments are added to the wanted list. Each successful backup records
 * its folder in the static backupDirectories list, and DeleteAllBackupFiles later empties that
 * list under the same lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Claunia.PropertyList;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.SMS;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// iTunes backups of the phone: back up (watching for chosen files), restore, and the
    /// encryption and folder questions around them.
    /// </summary>
    internal class ITunesFileManager : IiTunes
    {
        /// <summary>
        /// Every folder a backup of this manager went into, for DeleteAllBackupFiles.
        /// </summary>
        internal static List<string> backupDirectories = new List<string>();

        /// <summary>
        /// Its BaseDevice is the AMDevice every task gets and the source of the UDID used in folder
        /// paths.
        /// </summary>
        private IOSDevice device;

        public ITunesFileManager(IOSDevice device)
        {
            this.device = device;
        }

        public IAsyncTask ItunesBackup(SyncCompletedHandler completed, string backupFolder)
        {
            // A full backup with no watch list: no watcher thread starts, so only a cancel ends it
            // early, attachments are off and CopyFound stays false.
            return ItunesBackup(completed, backupFolder, null, null, null, true, false);
        }

        /// <summary>
        /// backupfiles are search patterns for Directory.GetFiles below
        /// &lt;backupFolder&gt;/&lt;UDID&gt;. With bstop true, the backup is asked to end as soon
        /// as all of them, and any attachments added, were found.
        /// </summary>
        public IAsyncTask ItunesBackup(SyncCompletedHandler completed, string backupFolder, WhenBackupFiles backupNotice, string[] backupfiles, object userState, bool bstop = true, bool bBackupAttach = true)
        {
            ITunesBackupTask task = new ITunesBackupTask(device.BaseDevice, backupFolder, backupNotice, backupfiles, bstop, bBackupAttach, false, completed, userState);
            task.Start(false);
            return task;
        }

        public AsyncTask BackupAndCopyFiles(SyncCompletedHandler completed, string backupFolder, bool isDeleteFiles, string[] findfiles, object userState)
        {
            // This is a watched backup with early stop and attachments on, plus CopyFound.
            // isDeleteFiles acts only because CopyFound is set here.
            ITunesBackupTask task = new ITunesBackupTask(device.BaseDevice, backupFolder, null, findfiles, true, true, isDeleteFiles, completed, userState);
            task.CopyFound = true;
            task.Start(false);
            return task;
        }

        public IAsyncTask ItunesRestore(SyncCompletedHandler completed, string restoreFolder, string Password)
        {
            // The password goes unchanged to MobileBackup2Service.Restore; this task has no
            // userState.
            ITunesRestoreTask task = new ITunesRestoreTask(device.BaseDevice, restoreFolder, Password, completed);
            task.Start(false);
            return task;
        }

        /// <summary>
        /// Asks the phone and waits for the answer, which the task also carries as its ErrorCode.
        /// </summary>
        public int CheckEncryBeforeBackup(SyncCompletedHandler completed, object userState)
        {
            EncryptCheckTask task = new EncryptCheckTask(device.BaseDevice, completed, userState);
            task.Start(false);
            // ErrorCode is read only after Wait, so it holds what EncryptCheckTask.OnWork set: 1
            // when WillEncrypt is true, else 0.
            task.Wait(-1);
            return task.ErrorCode;
        }

        /// <summary>
        /// Reads IsEncrypted from the backup's Manifest.plist, in the phone's folder of the backup
        /// or in the folder itself; any failure gives false.
        /// </summary>
        public bool IsEncryAfterBackup(string backupFolder)
        {
            try
            {
                // For example, folder C:\b and UDID abc gives C:\b\abc\Manifest.plist first and
                // C:\b\Manifest.plist second, which is where a CopyFound whole backup leaves its
                // copy.
                string manifest = Path.Combine(backupFolder, device.BaseDevice.UDID, "Manifest.plist");
                if (!File.Exists(manifest))
                {
                    manifest = Path.Combine(backupFolder, "Manifest.plist");
                }
                NSDictionary dict = (NSDictionary)PropertyListParser.Parse(manifest);
                // A missing key gives false; a value that is not an NSNumber throws and so also
                // ends in false.
                return dict.ContainsKey("IsEncrypted") && ((NSNumber)dict["IsEncrypted"]).ToBool();
            }
            catch (Exception ex)
            {
                Loger.WriteLine("IsEncryAfterBackup failed: " + ex.Message, LogLevel.Errors);
                return false;
            }
        }

        public void DeleteAllBackupFiles()
        {
            // This is the same lock the backup task takes when it adds a folder, so a backup that
            // finishes meanwhile cannot change the list during the loop.
            lock (backupDirectories)
            {
                foreach (string directory in backupDirectories)
                {
                    try
                    {
                        if (Directory.Exists(directory))
                        {
                            // The delete is recursive, so it takes the <UDID> backup and any
                            // copies at the top of the folder.
                            Directory.Delete(directory, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A folder that fails is logged and skipped so the remaining ones are
                        // still deleted.
                        Loger.WriteLine("DeleteAllBackupFiles " + directory + " failed: " + ex.Message, LogLevel.Errors);
                    }
                }
                // The list is cleared even when some deletes failed, so those folders are no
                // longer tracked.
                backupDirectories.Clear();
            }
        }

        /// <summary>
        /// Random and special paths lie in CUSTOM_BACKUPS on the largest disk, and a random one is
        /// created; the iTunes path is the one iTunes uses, empty when it does not exist.
        /// </summary>
        public string GetBackupFolder(BackupType backupType)
        {
            string root = Path.Combine(BackupAndRestore.GetMaxDisk(), "CUSTOM_BACKUPS");
            switch (backupType)
            {
                case BackupType.RandomPathBackup:
                    string path = Path.Combine(root, IOSUtils.GetRandomFileName());
                    // Only this case creates its folder; the special path is returned whether it
                    // exists or not.
                    Directory.CreateDirectory(path);
                    return path;
                case BackupType.SpecialPathBackup:
                    // A backup into this folder writes to CUSTOM_BACKUPS/<UDID>/<UDID>, since the
                    // backup task appends the UDID again.
                    return Path.Combine(root, device.BaseDevice.UDID);
                default:
                    string itunes = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Apple Computer", "MobileSync", "Backup");
                    // This branch covers every other BackupType, giving %AppData%\Apple
                    // Computer\MobileSync\Backup, or an empty string for the caller to test when
                    // that folder is missing.
                    return Directory.Exists(itunes) ? itunes : string.Empty;
            }
        }
    }

    /// <summary>
    /// Runs the phone's backup into a folder. Files named in the watch list are copied to the top
    /// of the folder as they arrive; the messages database also puts its attachments on the list.
    /// </summary>
    internal class ITunesBackupTask : SEAsyncTask
    {
        private AMDevice device;
        private string backupFolder;
        private WhenBackupFiles backupNotice;
        /// <summary>
        /// The watch list of file-name patterns. The watcher removes each one once found and may
        /// append attachment names, and OnWork reads its count for the early-stop test.
        /// </summary>
        private List<string> pendingFiles = new List<string>();
        /// <summary>
        /// When true, the backup is asked to end once pendingFiles is empty.
        /// </summary>
        private bool bstop;
        /// <summary>
        /// When true, the attachments of a found messages database are added to the watch list.
        /// </summary>
        private bool bBackupAttach;
        /// <summary>
        /// Deletes the &lt;UDID&gt; folder after a successful backup, but only together with
        /// CopyFound.
        /// </summary>
        private bool isDeleteFiles;
        /// <summary>
        /// OnWork sets this after Backup returns or throws; the watcher reads it to decide on its
        /// final pass.
        /// </summary>
        private bool backupEnded;

        /// <summary>
        /// Set for BackupAndCopyFiles: once the backup is done, what was found stays at the top
        /// (with "" in the list, the whole backup).
        /// </summary>
        internal bool CopyFound;

        public ITunesBackupTask(AMDevice device, string backupFolder, WhenBackupFiles backupNotice, string[] backupfiles, bool bstop, bool bBackupAttach, bool isDeleteFiles, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
            this.backupFolder = backupFolder;
            this.backupNotice = backupNotice;
            this.bstop = bstop;
            this.bBackupAttach = bBackupAttach;
            this.isDeleteFiles = isDeleteFiles;
            if (backupfiles != null)
            {
                // The names are copied into the task's own list, so the watcher can add and remove
                // entries without touching the caller's array.
                pendingFiles.AddRange(backupfiles);
            }
        }

        /// <summary>
        /// This is where the backup service puts this phone's files, and where the watcher
        /// searches.
        /// </summary>
        private string DeviceBackupPath
        {
            get { return Path.Combine(backupFolder, device.UDID); }
        }

        protected override bool OnWork(object workUserState)
        {
            // An empty entry means "copy the whole backup" and is not a search pattern, and Remove
            // drops only its first occurrence. With a list of just "", the count is 0, so no
            // watcher starts and bstop cannot end the backup early.
            bool wholeBackup = pendingFiles.Remove("");
            Thread watcher = null;
            try
            {
                // The folder is created first so the watcher can poll it before the service writes
                // anything.
                Directory.CreateDirectory(backupFolder);
                if (pendingFiles.Count > 0)
                {
                    watcher = new Thread(Watch);
                    watcher.IsBackground = true;
                    watcher.Start();
                }
                MobileBackup2Service backup = new MobileBackup2Service(device);
                // Once the watcher has emptied the list, the stop function returns true and asks
                // Backup to end early. IsCancelled stays false, so a zero code then counts as
                // Success, not UserStop.
                int code = backup.Backup(backupFolder, OnSEProgress, () => IsCancelled || (bstop && watcher != null && pendingFiles.Count == 0));
                // This flag is set before Join so the watcher makes one more pass over the
                // finished backup and then leaves its loop.
                backupEnded = true;
                if (watcher != null)
                {
                    // Joining first means every copy and added attachment is handled before
                    // results are set, the whole backup is copied and the <UDID> folder is
                    // deleted.
                    watcher.Join();
                }
                ErrorCode = code;
                // Code 0 with no cancel gives Success; code 0 after a cancel gives UserStop; any
                // nonzero code gives Error, with the code kept in ErrorCode.
                SyncResult = code != 0 ? SyncResult.Error : IsCancelled ? SyncResult.UserStop : SyncResult.Success;
                if (code == 0)
                {
                    // Only successful backups are tracked, and the Contains check keeps one entry
                    // per folder when the same folder is backed up again.
                    lock (ITunesFileManager.backupDirectories)
                    {
                        if (!ITunesFileManager.backupDirectories.Contains(backupFolder))
                        {
                            ITunesFileManager.backupDirectories.Add(backupFolder);
                        }
                    }
                    if (CopyFound && wholeBackup)
                    {
                        // GetFiles without recursion takes only the top level, so subfolders of
                        // the backup are not copied.
                        foreach (string file in Directory.GetFiles(DeviceBackupPath))
                        {
                            CopyToTop(file);
                        }
                    }
                    if (CopyFound && isDeleteFiles)
                    {
                        // This runs after the copies above, so only the top-level copies remain in
                        // backupFolder.
                        Directory.Delete(DeviceBackupPath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ItunesBackup failed: " + ex.Message, LogLevel.Errors);
                ErrorText = ex.Message;
                SyncResult = SyncResult.Error;
                // Setting the flag lets a watcher that is still running end after its next pass;
                // it is not joined on this path.
                backupEnded = true;
            }
            // Progress reaches 100 and completion fires on every path, whether the backup
            // succeeded or not.
            OnSEProgress(100);
            FireCompleted(SyncResult == SyncResult.Success);
            return SyncResult == SyncResult.Success;
        }

        /// <summary>
        /// Looks for the pending names in the backup every half second until all were found, and
        /// once more after the backup has ended.
        /// </summary>
        private void Watch()
        {
            // This is the messages database's name as BackupAndRestore.GetBackupFileName gives it;
            // the lower-cased pending names are compared with it below.
            string smsDb = BackupAndRestore.GetBackupFileName("HomeDomain", "Library/SMS/sms.db");
            while (true)
            {
                // The flag is read before the scan, so a pass that may be the last began after the
                // backup ended and sees files written at its very end.
                bool last = backupEnded;
                bool added = false;
                // The loop runs over a copy because its body removes and adds names in the list.
                foreach (string name in pendingFiles.ToArray())
                {
                    // Until the service creates the <UDID> folder there is nothing to search. Each
                    // name is a GetFiles pattern, matched in all subfolders.
                    string[] found = Directory.Exists(DeviceBackupPath) ? Directory.GetFiles(DeviceBackupPath, name, SearchOption.AllDirectories) : new string[0];
                    if (found.Length == 0)
                    {
                        continue;
                    }
                    // Only the first match is copied and reported, even when the pattern matches
                    // several files.
                    string copy = CopyToTop(found[0]);
                    if (backupNotice != null)
                    {
                        backupNotice(copy);
                    }
                    // For the messages database, SmsAttachment lists the attachment names of the
                    // found file according to the phone's major version. Names already pending are
                    // not added twice.
                    if (bBackupAttach && name.ToLower() == smsDb)
                    {
                        SmsAttachment attachments = new SmsAttachment();
                        foreach (string attachment in attachments.GetAllAttchment(device.Info.ProductVersion.Major, found[0]))
                        {
                            if (!pendingFiles.Contains(attachment))
                            {
                                pendingFiles.Add(attachment);
                                // Setting added forces another pass even after the backup ended,
                                // so new names are searched at least once.
                                added = true;
                            }
                        }
                    }
                    // A found name is removed whether or not attachments were added, so each name
                    // is handled once.
                    pendingFiles.Remove(name);
                }
                // The loop ends when nothing is left, or when a pass that began after the backup
                // ended added nothing; names still missing then stay unfound.
                if (pendingFiles.Count == 0 || (last && !added))
                {
                    break;
                }
                // The watcher polls every half second while the backup is still running or
                // attachments were just added.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Copies a backup file to the top of the backup folder and gives the copy's path.
        /// </summary>
        private string CopyToTop(string file)
        {
            // Only the file name is kept, so found files with the same name land on one path and,
            // since File.Copy overwrites, the later one wins.
            string target = Path.Combine(backupFolder, Path.GetFileName(file));
            // This check avoids copying a file onto itself.
            if (target != file)
            {
                File.Copy(file, target, true);
            }
            return target;
        }
    }

    /// <summary>
    /// Runs MobileBackup2Service.Restore from a folder with a password and maps its code to
    /// SyncResult the same way the backup task does.
    /// </summary>
    internal class ITunesRestoreTask : SEAsyncTask
    {
        private AMDevice device;
        private string restoreFolder;
        private string password;

        public ITunesRestoreTask(AMDevice device, string restoreFolder, string password, SyncCompletedHandler completed)
            : base(completed, null)
        {
            this.device = device;
            this.restoreFolder = restoreFolder;
            this.password = password;
        }

        protected override bool OnWork(object workUserState)
        {
            try
            {
                // The stop function here is only IsCancelled; unlike the backup, a restore has no
                // early stop.
                int code = new MobileBackup2Service(device).Restore(restoreFolder, password, OnSEProgress, () => IsCancelled);
                ErrorCode = code;
                // For example, a nonzero code such as -31 gives Error with ErrorCode -31, while
                // code 0 gives Success, or UserStop after a cancel.
                SyncResult = code != 0 ? SyncResult.Error : IsCancelled ? SyncResult.UserStop : SyncResult.Success;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ItunesRestore failed: " + ex.Message, LogLevel.Errors);
                ErrorText = ex.Message;
                SyncResult = SyncResult.Error;
            }
            // As with the backup, progress reaches 100 and completion fires on both the success
            // and the failure path.
            OnSEProgress(100);
            FireCompleted(SyncResult == SyncResult.Success);
            return SyncResult == SyncResult.Success;
        }
    }

    /// <summary>
    /// ErrorCode is 1 when the phone encrypts its backups, else 0.
    /// </summary>
    internal class EncryptCheckTask : SEAsyncTask
    {
        private AMDevice device;

        public EncryptCheckTask(AMDevice device, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
        }

        protected override bool OnWork(object workUserState)
        {
            // SyncResult is Success either way, so the answer lies only in ErrorCode; nothing on
            // the phone is changed.
            ErrorCode = device.Info.WillEncrypt ? 1 : 0;
            SyncResult = SyncResult.Success;
            FireCompleted(true);
            return true;
        }
    }
}
