using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Tests
{
    public class JunkCleanTests
    {
        private static IRubbishFileList Scan(Phone phone, RubbishFileType type)
        {
            SyncCompletedEventArgs e = Phone.Run(done => phone.Managers.CleanManager.ScanRubbish(type, null, null, done, null));
            Assert.Equal(SyncResult.Success, e.Result);
            Assert.Equal(SyncState.SYNC_STATE_LOADED, phone.Managers.CleanManager.GetLoadState(type));
            return phone.Managers.CleanManager.GetRubbishList(type);
        }

        private static List<string> Clean(Phone phone, RubbishFileType type, SyncResult expected = SyncResult.Success)
        {
            List<string> removed = new List<string>();
            SyncCompletedEventArgs e = Phone.Run(done => phone.Managers.CleanManager.CleanUp(type, null, (sender, file) => removed.Add(file.FilePath), done, null));
            Assert.Equal(expected, e.Result);
            return removed;
        }

        private static string[] Paths(IRubbishFileList list)
        {
            return list.Select(f => f.FilePath).OrderBy(p => p, System.StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void Downloads_ScanListsLeftoversAndCleanEmptiesTheDatabase()
        {
            using (Phone phone = new Phone())
            {
                phone.Write("Media/Downloads/a.download", "12345");
                phone.Write("Media/Downloads/part/b.tmp", "123");
                string[] tables = { "asset", "client", "download", "download_policy", "download_state", "finished_download", "persistent_download" };
                phone.Database("Media/Downloads/downloads.28.sqlitedb", tables.SelectMany(t => new[] { "create table " + t + "(id)", "insert into " + t + " values(1)" }).ToArray());

                IRubbishFileList list = Scan(phone, RubbishFileType.DownloadTemp);
                Assert.Equal(new[] { "/Downloads/a.download", "/Downloads/part/b.tmp" }, Paths(list));
                Assert.Equal(8, list.TotalFileSize);
                Assert.Equal(2, list.TotalCounts);

                Assert.Equal(2, Clean(phone, RubbishFileType.DownloadTemp).Count);
                Assert.False(phone.Exists("Media/Downloads/a.download"));
                Assert.False(System.IO.Directory.Exists(phone.PathOf("Media/Downloads/part")));
                phone.Database("Media/Downloads/downloads.28.sqlitedb");
                using (var helper = new ZALRELIN.Common.Data.SqliteHelper(phone.PathOf("Media/Downloads/downloads.28.sqlitedb"), System.Data.SQLite.SQLiteDateFormats.Ticks, System.DateTimeKind.Unspecified))
                {
                    foreach (string table in tables)
                    {
                        Assert.Equal(0, helper.ExecuteDataTable("select * from " + table).Rows.Count);
                    }
                }
            }
        }

        [Fact]
        public void CrashLogs_SecurityLogsAreIgnoredAndStay()
        {
            using (Phone phone = new Phone())
            {
                phone.Write("CrashReports/App-1.ips", "crash");
                phone.Write("CrashReports/Retired/Old-2.ips", "old crash");
                phone.Write("CrashReports/SecurityAgent-3.ips", "kept");

                IRubbishFileList list = Scan(phone, RubbishFileType.LogFile);
                Assert.Equal(new[] { "/App-1.ips", "/Retired/Old-2.ips" }, Paths(list));

                // A listed log that is gone by the clean is not reported as removed by it.
                System.IO.File.Delete(phone.PathOf("CrashReports/App-1.ips"));
                Assert.Equal(new[] { "/Retired/Old-2.ips" }, Clean(phone, RubbishFileType.LogFile));
                Assert.False(phone.Exists("CrashReports/App-1.ips"));
                Assert.False(phone.Exists("CrashReports/Retired/Old-2.ips"));
                Assert.True(phone.Exists("CrashReports/SecurityAgent-3.ips"));
            }
        }

        [Fact]
        public void PhotoVideoCache_CleanRemovesTheThumbnailsAndRemakesTheFolder()
        {
            using (Phone phone = new Phone())
            {
                phone.Write("Media/DCIM/.THMB/100APPLE/IMG_1.THM", "thumb");
                phone.Write("Media/DCIM/.THMB/100APPLE/IMG_2.THM", "thumb");
                phone.Write("Media/DCIM/100APPLE/IMG_1.JPG", "photo");

                Assert.Equal(new[] { "/DCIM/.THMB/100APPLE/IMG_1.THM", "/DCIM/.THMB/100APPLE/IMG_2.THM" }, Paths(Scan(phone, RubbishFileType.PhotoVideo)));
                // A thumbnail whose delete fails is not reported as removed.
                System.IO.File.Delete(phone.PathOf("Media/DCIM/.THMB/100APPLE/IMG_1.THM"));
                Assert.Equal(new[] { "/DCIM/.THMB/100APPLE/IMG_2.THM" }, Clean(phone, RubbishFileType.PhotoVideo));
                Assert.Empty(System.IO.Directory.GetFileSystemEntries(phone.PathOf("Media/DCIM/.THMB")));
                Assert.True(phone.Exists("Media/DCIM/100APPLE/IMG_1.JPG"));
            }
        }

        [Fact]
        public void ITunesSync_FilesTheDatabasesStillListStay()
        {
            using (Phone phone = new Phone())
            {
                phone.Write("Media/iTunes_Control/Music/F00/LISTED.mp3", "song");
                phone.Write("Media/iTunes_Control/Music/F01/GONE.mp3", "old song");
                phone.Database("Media/iTunes_Control/iTunes/MediaLibrary.sqlitedb",
                    "create table item(item_pid, base_location_id)", "create table base_location(base_location_id, path)", "create table item_extra(item_pid, location)",
                    "insert into base_location values(1, 'iTunes_Control/Music/F00')", "insert into item values(7, 1)", "insert into item_extra values(7, 'LISTED.mp3')");
                phone.Write("Media/DCIM/100APPLE/IMG_0001.JPG", "photo");
                phone.Write("Media/DCIM/100APPLE/IMG_0001.MOV", "live photo part");
                phone.Write("Media/DCIM/100APPLE/IMG_0002.JPG", "deleted photo");
                phone.Database("Media/PhotoData/Photos.sqlite", "create table ZGENERICASSET(ZDIRECTORY, ZFILENAME)", "insert into ZGENERICASSET values('DCIM/100APPLE', 'IMG_0001.JPG')");
                phone.Write("Media/iTunes_Control/Sync/state.plist", "sync");
                phone.Write("Media/PublicStaging/upload.ipa", "staged");

                IRubbishFileList list = Scan(phone, RubbishFileType.ITunesSync);
                string[] junk = { "/DCIM/100APPLE/IMG_0002.JPG", "/PublicStaging/upload.ipa", "/iTunes_Control/Music/F01/GONE.mp3", "/iTunes_Control/Sync/state.plist" };
                Assert.Equal(junk, Paths(list));
                Assert.Equal(4, list.TotalCounts);

                System.IO.File.Delete(phone.PathOf("Media/iTunes_Control/Sync/state.plist"));
                Assert.Equal(junk.Take(3).ToArray(), Clean(phone, RubbishFileType.ITunesSync).OrderBy(p => p, System.StringComparer.Ordinal).ToArray());
                Assert.True(phone.Exists("Media/iTunes_Control/Music/F00/LISTED.mp3"));
                Assert.True(phone.Exists("Media/DCIM/100APPLE/IMG_0001.MOV"));
                Assert.False(phone.Exists("Media/iTunes_Control/Music/F01/GONE.mp3"));
                Assert.False(phone.Exists("Media/DCIM/100APPLE/IMG_0002.JPG"));
                Assert.False(phone.Exists("Media/PublicStaging/upload.ipa"));
            }
        }

        [Fact]
        public void UnscannedCategoryCleansNothingAndAnEmptyFolderScansEmpty()
        {
            using (Phone phone = new Phone())
            {
                phone.Write("Media/Downloads/a.download", "x");
                Assert.Empty(Clean(phone, RubbishFileType.DownloadTemp, SyncResult.Error));
                Assert.True(phone.Exists("Media/Downloads/a.download"));
                Assert.Empty(Scan(phone, RubbishFileType.PhotoVideo));
            }
        }

        [Fact]
        public void CancelledScanEndsAsCancelled()
        {
            using (Phone phone = new Phone())
            {
                phone.Write("Media/Downloads/a.download", "x");
                SyncCompletedEventArgs e = Phone.Run(done =>
                {
                    IAsyncTask task = phone.Managers.CleanManager.ScanRubbish(RubbishFileType.DownloadTemp, null, null, done, null);
                    task.Cancel();
                    return task;
                });
                Assert.Equal(SyncResult.UserStop, e.Result);
                // The cancel reaches the cleaner on a pool thread up to 5 s later and stops every
                // copy of the process; wait it out so the next test starts clean.
                System.Threading.Thread.Sleep(5500);
                ZALRELIN.Device.IOS.AFCFileServiceRubbishHelper.StopWrite = false;
            }
        }
    }
}
