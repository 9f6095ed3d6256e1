using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>An app is listed, or its uninstall starts.</summary>
    public delegate void AppItemChangedHandler(IAppItem app);

    /// <summary>An app's uninstall ended.</summary>
    public delegate void AppUninstallResultHandler(object sender, AppUninstallResult result);

    public class AppUninstallResult
    {
        public AppUninstallResult(IAppItem app, SyncResult result)
        {
            App = app;
            Result = result;
        }

        public IAppItem App { get; private set; }

        public SyncResult Result { get; private set; }
    }

    /// <summary>
    /// Lists the phone's apps and uninstalls chosen ones.
    /// </summary>
    public interface IAppUninstallManager
    {
        /// <summary>Lists the apps into AppList and UnignoredAppList, and their count into AppCount.</summary>
        IAsyncTask ScanApps(int scoring, AppItemChangedHandler clearArea, AppItemChangedHandler filter, SyncCompletedHandler syncCompletedHandler, object tag);
        /// <summary>Uninstalls the apps one at a time.</summary>
        IAsyncTask UninstallApps(List<IAppItem> clearList, AppItemChangedHandler clearArea, AppUninstallResultHandler clearOption, SyncCompletedHandler syncCompletedHandler, object tag);
        List<IAppItem> AppList { get; }
        int AppCount { get; set; }
        List<IAppItem> UnignoredAppList { get; }
    }
}
