/*
 * OnWork removes the apps in order, one per RemoveApps call, then sets SyncResult to Completed,
 * Canceled or Failed and fires completion. Each app advances progress twice, once before and once
 * after its removal. A failed removal is reported only through the result callback and does not
 * change the overall result. Cancel sets a flag that is checked before each app, so the app
 * currently being removed still finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Data.SQLite;
using ZALRELIN;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Uninstalls a list of apps one at a time, raising per-file start and result callbacks and
    /// reporting progress from 0 to 100.
    /// </summary>
    internal class UninstallAppTask : SEAsyncTask
{
    private IOSAppUninstallManager manager;
    private List<IAppItem> apps;
    private AppItemChangedHandler uninstallStarting;
    private AppUninstallResultHandler uninstallResult;
    private bool bCancel;
    public UninstallAppTask(IOSAppUninstallManager manager, List<IAppItem> apps, AppItemChangedHandler uninstallStarting, AppUninstallResultHandler uninstallResult, ZALRELIN.Device.SyncCompletedHandler OnSyncCompleted, object syncCookie)
			: base(OnSyncCompleted, syncCookie)
		{
			this.manager = manager;
            this.apps = apps;
            this.uninstallStarting = uninstallStarting;
            this.uninstallResult = uninstallResult;
	}

		protected override bool OnWork(object sender)
		{
  


        try
        {

            // A null or empty list reports failure at once, without the final progress of 100.
            if (apps == null || apps.Count == 0)
            {
                base.SyncResult = SyncResult.Failed;
                base.FireCompleted(base.SyncResult == SyncResult.Completed);
                return false;
            }

            Trace.WriteLine(String.Format("DelFileCount: <{0}>", apps.Count));

            int iProgress = 0;

            base.SyncResult = SyncResult.Completed;
            foreach (IAppItem item in apps)
            {
                // An item that is not an AppItemInfo throws here. The catch then marks the task
                // Failed and skips the remaining apps.
                AppItemInfo app = (AppItemInfo)item;
                if (bCancel)
                {
                    base.SyncResult = SyncResult.Canceled;
                    break;
                }
                
                RaiseStartCallback(app);
                DoProgressCallback(ref iProgress);

                Trace.WriteLine("DelFileNum: [" + iProgress.ToString() + "] DelFileName: [" + app.DisplayName);

                bool bRemoved = manager.appManager.RemoveApps(new AppItemInfo[] { app }, null);

                Trace.WriteLine("Server Respond Delete file this try:" + (bRemoved ? "Success" : "Failed"));
                // Waits 2.5 seconds after each removal, before the result callback and progress
                // update, so each app takes at least that long.
                System.Threading.Thread.Sleep(2500);
                RaiseFinishedCallback(app, bRemoved);
                DoProgressCallback(ref iProgress);
            }

            Trace.WriteLine("Delete All Files Finished.");
        }
        catch (Exception ex)
        {
            Trace.WriteLine("DeleteFle Exception:" + ex.Message);
            base.SyncResult = SyncResult.Failed;
        }

        // Progress is forced to 100 even after a cancel or an exception, before completion fires.
        base.OnProgress(100);
        base.FireCompleted(base.SyncResult == SyncResult.Completed);

        return base.SyncResult == SyncResult.Completed;
    }
    
    private void DoProgressCallback(ref int iProgress)
    {
        iProgress++;
        // The denominator is two calls per app, with integer division. With 3 apps it is 6, so the
        // first call reports 16, the second 33, and the sixth 100.
        base.OnProgress(iProgress * 100 / (apps.Count * 2));
    }


    public override void Cancel()
    {
        bCancel = true;
        base.Cancel();
    }

    /// <summary>
    /// Exceptions thrown by the caller's handler are logged and swallowed, so one failing callback
    /// does not stop the uninstall loop.
    /// </summary>
    private void RaiseStartCallback(AppItemInfo app)
    {
        try
        {
            if (uninstallStarting != null)
            {
                uninstallStarting(app);
            }
        }
        catch (System.Exception ex)
        {
            Trace.WriteLine("UninstallAppTask RaiseFinishedCallback Exception:" + ex.Message);
        }

    }

    private void RaiseFinishedCallback(AppItemInfo app, bool bRemoved)
    {
        try
        {
            if (uninstallResult != null)
            {
                // The per-app result is Completed or Failed from RemoveApps' answer alone,
                // independent of the task's overall SyncResult.
                AppUninstallResult result = new AppUninstallResult(app, bRemoved ? SyncResult.Completed : SyncResult.Failed);
                uninstallResult(this, result);
            }
        }
        catch (System.Exception ex)
        {
            Trace.WriteLine("UninstallAppTask RaiseFinishedCallback Exception:" + ex.Message);
        }
    }
}
}
