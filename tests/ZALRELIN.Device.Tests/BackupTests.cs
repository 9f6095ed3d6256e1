using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Tests
{
    public class BackupTests
    {
        /// <summary>
        /// Built from domain, a hyphen and the path, as the backup service names the files it
        /// copies.
        /// </summary>
        private static string Name(string domain, string path)
        {
            return ZALRELIN.Common.HashHelper.ComputeSHA1(domain + "-" + path, System.Text.Encoding.UTF8, true);
        }

        /// <summary>
        /// Backup name of the messages database, the file the watched backups wait for.
        /// </summary>
        private static readonly string SmsDb = Name("HomeDomain", "Library/SMS/sms.db");

        /// <summary>A phone with notes, a photo and a messages database naming two attachments.</summary>
        private static Phone WithMessages()
        {
            Phone phone = new Phone();
            phone.Write("HomeDomain/Library/Notes/note.txt", "a note");
            phone.Write("Media/DCIM/100APPLE/IMG_0001.JPG", "photo");
            phone.Write("Media/Library/SMS/Attachments/ab/01/IMG_1.jpeg", "picture");
            phone.Write("Media/Library/SMS/Attachments/cd/02/voice.caf", "voice");
            // The attachment rows name files with ~/ paths; their copies sit in MediaDomain, under
            // Library/SMS/Attachments.
            phone.Database("HomeDomain/Library/SMS/sms.db", "create table attachment(filename)",
                "insert into attachment values('~/Library/SMS/Attachments/ab/01/IMG_1.jpeg'), ('~/Library/SMS/Attachments/cd/02/voice.caf')");
            return phone;
        }

        private static SyncCompletedEventArgs Backup(Phone phone, string folder)
        {
            return Phone.Run(done => phone.Managers.ITunesManager.ItunesBackup(done, folder));
        }

        private static void Encrypt(Phone phone, string password)
        {
            // The backup service reads both facts: WillEncrypt marks the backup encrypted and
            // BackupPassword sets the key it checks.
            phone.Facts["WillEncrypt"] = new NSNumber(true);
            phone.Facts["BackupPassword"] = new NSString(password);
            phone.SaveFacts();
        }

        [Fact]
        public void BackupWritesThePhonesFilesUnderTheirBackupNames()
        {
            using (Phone phone = WithMessages())
            {
                string folder = phone.PathOf("backup");
                Assert.Equal(SyncResult.Success, Backup(phone, folder).Result);
                string device = Path.Combine(folder, phone.Facts["UniqueDeviceID"].ToString());
                Assert.Equal("a note", File.ReadAllText(Path.Combine(device, Name("HomeDomain", "Library/Notes/note.txt"))));
                Assert.Equal("photo", File.ReadAllText(Path.Combine(device, Name("MediaDomain", "DCIM/100APPLE/IMG_0001.JPG"))));
                Assert.True(File.Exists(Path.Combine(device, "Info.plist")));
                Assert.False(phone.Managers.ITunesManager.IsEncryAfterBackup(folder));
            }
        }

        [Fact]
        public void WatchedBackupCopiesTheMessagesAndTheirAttachmentsToTheTop()
        {
            using (Phone phone = WithMessages())
            {
                string folder = phone.PathOf("backup");
                List<string> noticed = new List<string>();
                // The callback sees the database first and then each attachment it names, in table
                // order; each is also copied to the top of the folder. The user state comes back
                // on the completion args.
                SyncCompletedEventArgs e = Phone.Run(done => phone.Managers.ITunesManager.ItunesBackup(done, folder, path => { noticed.Add(Path.GetFileName(path)); return 0; }, new[] { SmsDb }, "state"));
                Assert.Equal(SyncResult.Success, e.Result);
                Assert.Equal("state", e.UserState);
                string[] expected = { SmsDb, Name("MediaDomain", "Library/SMS/Attachments/ab/01/IMG_1.jpeg"), Name("MediaDomain", "Library/SMS/Attachments/cd/02/voice.caf") };
                Assert.Equal(expected, noticed);
                foreach (string name in expected)
                {
                    Assert.True(File.Exists(Path.Combine(folder, name)));
                }
            }
        }

        [Fact]
        public void WatchingForAFileThePhoneLacksEndsWithTheBackup()
        {
            using (Phone phone = WithMessages())
            {
                List<string> noticed = new List<string>();
                // Waiting for a name the phone does not have gives no callback and still ends in
                // Success.
                SyncCompletedEventArgs e = Phone.Run(done => phone.Managers.ITunesManager.ItunesBackup(done, phone.PathOf("backup"), path => { noticed.Add(path); return 0; }, new[] { Name("HomeDomain", "missing") }, null, true, false));
                Assert.Equal(SyncResult.Success, e.Result);
                Assert.Empty(noticed);
            }
        }

        [Fact]
        public void BackupAndCopyFilesKeepsWhatItFoundAndCanDropTheRest()
        {
            using (Phone phone = WithMessages())
            {
                string kept = phone.PathOf("kept"), dropped = phone.PathOf("dropped");
                string udid = phone.Facts["UniqueDeviceID"].ToString();
                // With false the per-phone backup folder is kept next to the copied files; with
                // true it is removed, though the copies stay.
                Assert.Equal(SyncResult.Success, Phone.Run(done => phone.Managers.ITunesManager.BackupAndCopyFiles(done, kept, false, new[] { SmsDb }, null)).Result);
                Assert.True(File.Exists(Path.Combine(kept, SmsDb)));
                Assert.True(Directory.Exists(Path.Combine(kept, udid)));

                Assert.Equal(SyncResult.Success, Phone.Run(done => phone.Managers.ITunesManager.BackupAndCopyFiles(done, dropped, true, new[] { SmsDb }, null)).Result);
                Assert.True(File.Exists(Path.Combine(dropped, SmsDb)));
                Assert.True(File.Exists(Path.Combine(dropped, Name("MediaDomain", "Library/SMS/Attachments/cd/02/voice.caf"))));
                Assert.False(Directory.Exists(Path.Combine(dropped, udid)));
            }
        }

        [Fact]
        public void EncryptedBackupRestoresOnlyWithItsPassword()
        {
            using (Phone phone = WithMessages())
            {
                // Gives 1 once the phone's facts say it encrypts backups, 0 before.
                Assert.Equal(0, phone.Managers.ITunesManager.CheckEncryBeforeBackup(null, null));
                Encrypt(phone, "s3cret");
                Assert.Equal(1, phone.Managers.ITunesManager.CheckEncryBeforeBackup(null, null));
                string folder = phone.PathOf("backup");
                Backup(phone, folder);
                Assert.True(phone.Managers.ITunesManager.IsEncryAfterBackup(folder));

                phone.Write("HomeDomain/Library/Notes/note.txt", "changed");
                File.Delete(phone.PathOf("Media/DCIM/100APPLE/IMG_0001.JPG"));
                // A wrong password must fail with the service's PasswordError code and leave the
                // changed note as it is.
                IAsyncTask wrong = phone.Managers.ITunesManager.ItunesRestore(null, folder, "guess");
                ((AsyncTask)wrong).Wait(-1);
                Assert.Equal(SyncResult.Error, wrong.SyncResult);
                Assert.Equal(-0x1f, wrong.ErrorCode);
                Assert.Equal("changed", File.ReadAllText(phone.PathOf("HomeDomain/Library/Notes/note.txt")));

                // The right password restores the note and the deleted photo.
                Assert.Equal(SyncResult.Success, Phone.Run(done => phone.Managers.ITunesManager.ItunesRestore(done, folder, "s3cret")).Result);
                Assert.Equal("a note", File.ReadAllText(phone.PathOf("HomeDomain/Library/Notes/note.txt")));
                Assert.True(phone.Exists("Media/DCIM/100APPLE/IMG_0001.JPG"));
            }
        }

        [Fact]
        public void DeleteAllBackupFilesRemovesTheBackupsMadeAndFoldersAreGiven()
        {
            using (Phone phone = WithMessages())
            {
                string folder = phone.PathOf("backup");
                Backup(phone, folder);
                phone.Managers.ITunesManager.DeleteAllBackupFiles();
                // The folder given to the earlier backup is removed entirely.
                Assert.False(Directory.Exists(folder));

                // A random backup folder is created on request, so the test removes it itself.
                string random = phone.Managers.ITunesManager.GetBackupFolder(BackupType.RandomPathBackup);
                Assert.True(Directory.Exists(random));
                Directory.Delete(random);
                Assert.EndsWith(phone.Facts["UniqueDeviceID"].ToString(), phone.Managers.ITunesManager.GetBackupFolder(BackupType.SpecialPathBackup));
                Assert.Equal(string.Empty, phone.Managers.ITunesManager.GetBackupFolder(BackupType.ItunesPathBackup));
            }
        }
    }
}
