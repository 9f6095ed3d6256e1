using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Tests
{
    public class AppJunkTests
    {
        /// <summary>
        /// Fails the test unless the app-junk scan ends in Success, then reads the manager's list.
        /// </summary>
        private static IAppRubbishList Scan(Phone phone)
        {
            Assert.Equal(SyncResult.Success, Phone.Run(done => phone.Managers.CleanManager.ScanRubbish(RubbishFileType.AppRubbish, null, null, done, null)).Result);
            return phone.Managers.CleanManager.AppJunkList;
        }

        private static void Clean(Phone phone)
        {
            Assert.Equal(SyncResult.Success, Phone.Run(done => phone.Managers.CleanManager.CleanUp(RubbishFileType.AppRubbish, null, null, done, null)).Result);
        }

        private static Phone TwoApps()
        {
            Phone phone = new Phone();
            // Notes has one file in each junk folder plus a document, which is not junk and must
            // survive a clean; Maps has a nested cache file.
            phone.App("com.example.notes", "Notes", "Library/Caches/a.cache", "Library/Cookies/c.binarycookies", "tmp/t.tmp", "Documents/keep.txt");
            phone.App("com.example.maps", "Maps", "Library/Caches/tiles/1.png");
            return phone;
        }

        [Fact]
        public void ScanSortsContainerFilesAndCleanKeepsDocuments()
        {
            using (Phone phone = TwoApps())
            {
                IAppRubbishList list = Scan(phone);
                Assert.Equal(2, list.Count);
                IAppRubbish notes = list.Find("com.example.notes");
                Assert.Equal("Notes", notes.DisplayName);
                Assert.Equal("/Library/Caches/a.cache", notes.CacheList[0].FilePath);
                Assert.Equal("/Library/Cookies/c.binarycookies", notes.CookieList[0].FilePath);
                Assert.Equal("/tmp/t.tmp", notes.TempList[0].FilePath);
                Assert.Equal(3, notes.TotalCount);
                // 4 is Notes' 3 junk files plus Maps' one; the document is not counted.
                Assert.Equal(4, list.TotalCount);

                Clean(phone);
                Assert.False(phone.Exists("Applications/com.example.notes/Container/Library/Caches/a.cache"));
                Assert.False(phone.Exists("Applications/com.example.notes/Container/tmp/t.tmp"));
                Assert.False(phone.Exists("Applications/com.example.maps/Container/Library/Caches/tiles/1.png"));
                Assert.True(phone.Exists("Applications/com.example.notes/Container/Documents/keep.txt"));
            }
        }

        [Fact]
        public void IgnoredFilesSurviveACleanAndTheChoiceOutlivesTheScan()
        {
            using (Phone phone = TwoApps())
            {
                IAppRubbishList list = Scan(phone);
                IAppRubbish notes = list.Find("com.example.notes");
                long cacheSize = notes.CacheList.NormalSize;
                // CancelIgnore on a list with nothing ignored still returns true and leaves the
                // sizes as they were.
                Assert.True(notes.CancelIgnore(AppRubbishType.Cache));
                Assert.Equal(cacheSize, notes.CacheList.NormalSize);
                Assert.Equal(3, notes.NormalCount);
                Assert.True(notes.Ignore(AppRubbishType.Cache));
                Assert.Equal(0, notes.CacheList.NormalSize);
                Assert.Equal(2, notes.NormalCount);
                // The list total drops from 4 to 3 with Notes' ignored cache file.
                Assert.Equal(3, list.TotalCount);

                // A fresh scan rebuilds the list, yet the cache file keeps its User mark.
                notes = Scan(phone).Find("com.example.notes");
                Assert.Equal(AppIgnoreType.User, notes.CacheList[0].IgnoreType);
                Assert.Equal(0, notes.CacheList.NormalCount);

                Assert.True(notes.CancelIgnore(AppRubbishType.Cache));
                Assert.Equal(cacheSize, notes.CacheList.NormalSize);
                // Total marks all three of Notes' lists, so the clean must leave its files while
                // Maps' cache goes.
                Assert.True(notes.Ignore(AppRubbishType.Total));
                Assert.Equal(0, notes.NormalSize);

                Clean(phone);
                Assert.True(phone.Exists("Applications/com.example.notes/Container/Library/Caches/a.cache"));
                Assert.True(phone.Exists("Applications/com.example.notes/Container/tmp/t.tmp"));
                Assert.False(phone.Exists("Applications/com.example.maps/Container/Library/Caches/tiles/1.png"));
            }
        }

        [Fact]
        public void SystemIgnoredPathStaysThroughIgnoreAndCancelIgnore()
        {
            using (Phone phone = new Phone())
            {
                phone.App("com.example.notes", "Notes", "Library/Caches/Snapshots/main.ktx", "Library/Caches/a.cache");
                IAppRubbish notes = Scan(phone).Find("com.example.notes");
                // Files under Library/Caches/Snapshots come marked System, so only a.cache counts
                // as normal.
                Assert.Equal(AppIgnoreType.System, notes.CacheList.Find("/Library/Caches/Snapshots/main.ktx").IgnoreType);
                Assert.Equal(1, notes.CacheList.NormalCount);

                notes.Ignore(AppRubbishType.Cache);
                notes.CancelIgnore(AppRubbishType.Cache);
                Assert.Equal(1, notes.CacheList.NormalCount);

                Clean(phone);
                Assert.True(phone.Exists("Applications/com.example.notes/Container/Library/Caches/Snapshots/main.ktx"));
                Assert.False(phone.Exists("Applications/com.example.notes/Container/Library/Caches/a.cache"));
            }
        }
    }
}
