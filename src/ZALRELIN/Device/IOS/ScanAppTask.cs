/*
 * Background task that fills the manager's appList and unignoredAppList by asking
 * manager.appManager.GetApps for apps, retrying while none are reported. Cancel() raises a local
 * flag that the retry loop tests and tells appManager to stop, then defers to the base task.
 * OnWork reports progress 100 and fires completion, with success unless an exception occurred.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN;
using System.Diagnostics;

namespace ZALRELIN.Device.IOS
{
    internal class ScanAppTask : SEAsyncTask
    {
        IOSAppUninstallManager manager;
        AppItemChangedHandler clearArea;
        AppItemChangedHandler filter;

        int scoring;
        bool bCancel;

        public ScanAppTask(
           IOSAppUninstallManager manager, int scoring, AppItemChangedHandler clearArea, AppItemChangedHandler filter,
            ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
           : base(syncCompletedHandler, tag)
        {
            this.manager = manager;
            this.clearArea = clearArea;
            this.filter = filter;
            this.scoring = scoring;
        }

        public override void Cancel()
        {
            // Sets the local cancel flag and calls appManager.SetCancle() before base.Cancel(), so any
            // retry loop currently running exits at its next check.
            bCancel = true;

            if (manager.appManager != null)
            {
                manager.appManager.SetCancle();
            }

            base.Cancel();
        }

        protected override bool OnWork(object workUserState)
        {
            try
            {
                bCancel = false;
                // Success is assumed up front and only an exception changes it, so a scan that
                // ends with zero apps still completes successfully.
                base.SyncResult = SyncResult.Completed;
                this.manager.appList.Clear();

                List<AppItemInfo> apps = new List<AppItemInfo>();
                List<AppItemInfo> unignoredApps = new List<AppItemInfo>();

                // 重复扫描的次数   
                this.manager.unignoredAppList.Clear();
                this.manager.appCount = 0;
                int iScoringLoopCount = 0;
                // GetApps updates manager.appCount and unignoredApps by reference. A zero count is
                // retried after 300 ms, up to six calls in all: after the sixth zero result
                // iScoringLoopCount is 6, which exceeds 5, and the loop breaks.
                while (manager.appCount == 0 && !bCancel)
                {
                    Trace.Flush();
                    apps = this.manager.appManager.GetApps(
                        ref manager.appCount, ref unignoredApps,
                        this.scoring,
                        this.clearArea, this.filter, this);

                    // 超过重复扫描默认值则退出扫描  
                    iScoringLoopCount += 1;

                    if (this.manager.appCount == 0)
                    {
                        if (!bCancel)
                        {
                            if (iScoringLoopCount > 5)
                            {
                                break;
                            }
                            else
                            {
                                Thread.Sleep(300);
                                continue; // 继续扫描操作,确保返回结果集为0    
                            }
                        }
                    }
                }

                // The lists are filled only after the loop, so an exception inside GetApps leaves
                // appList as empty as it was cleared at the start.
                foreach (var app in apps)
                {
                    this.manager.appList.Add(app);
                }
                foreach (var unignoredApp in unignoredApps)
                {
                    this.manager.unignoredAppList.Add(unignoredApp);
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.StackTrace);

                base.SyncResult = SyncResult.Failed;
            }

            OnProgress(100);

            // The completion event fires before OnWork returns, with the same success value that
            // it returns.
            base.FireCompleted(base.SyncResult == SyncResult.Completed);
            return (base.SyncResult == SyncResult.Completed);
        }
    }
}
