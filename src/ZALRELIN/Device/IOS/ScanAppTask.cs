using System;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN;
using System.Diagnostics;

namespace ZALRELIN.Device.IOS
{
    internal class ScanAppTask : SEAsyncTask
    {
        IOSAppUninstallManager clearAppDevice;
        AppItemChangedHandler clearArea;
        AppItemChangedHandler filter;

        int __Scoring;
        bool __bCancel;

        public ScanAppTask(
           IOSAppUninstallManager device, int Scoring, AppItemChangedHandler clearArea, AppItemChangedHandler filter,
            ZALRELIN.Device.SyncCompletedHandler SyncComletedHandler, object tag)
           : base(SyncComletedHandler, tag)
        {
            this.clearAppDevice = device;
            this.clearArea = clearArea;
            this.filter = filter;
            this.__Scoring = Scoring;
        }

        public override void Cancel()
        {
            // Sets the local cancel flag and calls j.SetCancle() before base.Cancel(), so any retry loop
            // currently running exits at its next check.
            __bCancel = true;

            if (clearAppDevice.j != null)
            {
                bool __suc = clearAppDevice.j.SetCancle();
            }

            base.Cancel();
        }

        protected override bool OnWork(object workUserState)
        {
            try
            {
                __bCancel = false;
                base.SyncResult = SyncResult.Completed;
                this.clearAppDevice.i.Clear();

                List<AppItemInfo> __retlist = new List<AppItemInfo>();
                List<AppItemInfo> __retListNoIg = new List<AppItemInfo>();

                // 重复扫描的次数   
                this.clearAppDevice.l.Clear();
                this.clearAppDevice.k = 0;
                int iScoringLoopCount = 0;
                // The scan is retried while it returns a zero count, up to six attempts about 300
                // ms apart. An empty result after the last attempt is accepted as-is.
                while (clearAppDevice.k == 0 && !__bCancel)
                {
                    Trace.Flush();
                    __retlist = this.clearAppDevice.j.GetApps(
                        ref clearAppDevice.k, ref __retListNoIg,
                        this.__Scoring,
                        this.clearArea, this.filter, this);

                    // 超过重复扫描默认值则退出扫描  
                    iScoringLoopCount += 1;

                    if (this.clearAppDevice.k == 0)
                    {
                        if (!__bCancel)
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

                // The shared lists are filled only after the loop finishes, so readers never see
                // half-finished results.
                foreach (var __iLsit in __retlist)
                {
                    this.clearAppDevice.i.Add(__iLsit);
                }
                foreach (var __ifLsit in __retListNoIg)
                {
                    this.clearAppDevice.l.Add(__ifLsit);
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.StackTrace);

                base.SyncResult = SyncResult.Failed;
            }

            // Progress is reported as 100 even when the scan failed.
            OnProgress(100);

            base.FireCompleted(base.SyncResult == SyncResult.Completed);
            return (base.SyncResult == SyncResult.Completed);
        }
    }
}
