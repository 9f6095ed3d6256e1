using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Tests
{
    public class AppUninstallTests
    {
        private static Phone ThreeApps()
        {
            Phone phone = new Phone();
            phone.App("com.example.notes", "Notes", "Documents/a.txt");
            phone.App("com.example.maps", "Maps");
            // This identifier is one a rule holds back, so the unignored list has only the other
            // two.
            phone.App("com.apple.mobileme.fmip1", "Find iPhone");
            return phone;
        }

        private static IAppUninstallManager List(Phone phone)
        {
            IAppUninstallManager apps = phone.Managers.AppUninstallManager;
            Assert.Equal(SyncResult.Success, Phone.Run(done => apps.ScanApps(0, null, null, done, null)).Result);
            return apps;
        }

        [Fact]
        public void ListGivesEachAppAndThoseNoRuleHoldsBack()
        {
            using (Phone phone = ThreeApps())
            {
                IAppUninstallManager apps = List(phone);
                Assert.Equal(3, apps.AppCount);
                IAppItem notes = apps.AppList.Single(a => a.Indentifier == "com.example.notes");
                Assert.Equal("Notes", notes.DisplayName);
                Assert.Equal("2.0", notes.Version);
                Assert.Equal(4096, notes.AppSize);
                Assert.EndsWith("com.example.notes", notes.Path);
                // The order of the unignored list is not fixed, so the identifiers are sorted
                // before comparing.
                Assert.Equal(new[] { "com.example.maps", "com.example.notes" }, apps.UnignoredAppList.Select(a => a.Indentifier).OrderBy(i => i));
            }
        }

        [Fact]
        public void UninstallRemovesTheChosenAppsInOrder()
        {
            using (Phone phone = ThreeApps())
            {
                IAppUninstallManager apps = List(phone);
                List<string> events = new List<string>();
                List<IAppItem> chosen = apps.UnignoredAppList.ToList();
                SyncCompletedEventArgs e = Phone.Run(done => apps.UninstallApps(chosen, a => events.Add("start " + a.Indentifier), (sender, r) => events.Add(r.App.Indentifier + " " + r.Result), done, null));
                Assert.Equal(SyncResult.Success, e.Result);
                // Each app's start event must come before its result, and the apps go in the order
                // given.
                Assert.Equal(chosen.SelectMany(a => new[] { "start " + a.Indentifier, a.Indentifier + " Success" }), events);
                Assert.False(System.IO.Directory.Exists(phone.PathOf("Applications/com.example.notes")));
                // The held-back app is the one left after both others are removed.
                Assert.Equal(1, List(phone).AppCount);
            }
        }

        [Fact]
        public void AnAppThePhoneNoLongerHasFailsAndTheRestGoOn()
        {
            using (Phone phone = ThreeApps())
            {
                IAppUninstallManager apps = List(phone);
                List<IAppItem> chosen = apps.UnignoredAppList.ToList();
                // Removing the first app's folder behind the manager's back makes its uninstall
                // fail; the second must still be removed.
                System.IO.Directory.Delete(phone.PathOf("Applications/" + chosen[0].Indentifier), true);
                List<SyncResult> results = new List<SyncResult>();
                // A null start callback is accepted.
                Phone.Run(done => apps.UninstallApps(chosen, null, (sender, r) => results.Add(r.Result), done, null));
                Assert.Equal(new[] { SyncResult.Failed, SyncResult.Success }, results);
                Assert.False(System.IO.Directory.Exists(phone.PathOf("Applications/" + chosen[1].Indentifier)));
            }
        }
    }
}
