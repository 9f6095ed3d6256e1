using System;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN;
using System.Diagnostics;

namespace A
{
    internal class CSJ : HTJ
    {
        BSJ clearAppDevice;
        DPC clearArea;
        DPC filter;

        int __Scoring;
        bool __bCancel;

        public CSJ(
           BSJ device, int Scoring, DPC clearArea, DPC filter,
            ZALRELIN.Device.SyncCompletedHandler SyncComletedHandler, object tag)
           : base(SyncComletedHandler, tag)
        {
            this.clearAppDevice = device;
            this.clearArea = clearArea;
            this.filter = filter;
            this.__Scoring = Scoring;
        }

        public override void AB()
        {
            // Sets the local cancel flag and calls j.I() before base.AB(), so any retry loop
            // currently running exits at its next check.
            __bCancel = true;

            if (clearAppDevice.j != null)
            {
                bool __suc = clearAppDevice.j.I();
            }

            base.AB();
        }

        protected override bool I(object I)
        {
            try
            {
                __bCancel = false;
                base.SC = IHK.Z;
                this.clearAppDevice.i.Clear();

                System.Diagnostics.Trace.WriteLine(WTJ.I(1061));

                List<OSJ> __retlist = new List<OSJ>();
                List<OSJ> __retListNoIg = new List<OSJ>();

                // 重复扫描的次数   
                this.clearAppDevice.l.Clear();
                this.clearAppDevice.k = 0;
                int iScoringLoopCount = 0;
                // The scan is retried while it returns a zero count, up to six attempts about 300
                // ms apart. An empty result after the last attempt is accepted as-is.
                while (clearAppDevice.k == 0 && !__bCancel)
                {
                    Trace.Flush();
                    __retlist = this.clearAppDevice.j.I(
                        ref clearAppDevice.k, ref __retListNoIg,
                        this.__Scoring,
                        this.clearArea, this.filter, this);

                    // 超过重复扫描默认值则退出扫描  
                    iScoringLoopCount += 1;
                    System.Diagnostics.Trace.WriteLine(AUJ.I(WTJ.I(1096), iScoringLoopCount.ToString()));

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

                Trace.WriteLine(WTJ.I(1129));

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
                System.Diagnostics.Trace.WriteLine(AUJ.I(WTJ.I(1160), e.Message));
                System.Diagnostics.Trace.WriteLine(e.StackTrace);

                base.SC = IHK.B;
            }

            // Progress is reported as 100 even when the scan failed.
            JC(100);

            base.ZE(base.SC == IHK.Z);
            return (base.SC == IHK.Z);
        }
    }
}
