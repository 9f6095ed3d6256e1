/*
 * Background task that loads the candidate list by polling gh until it finds items or gives up,
 * then reports the count to the completed callback. Cancelling raises the shared stop flag before
 * the base cancel runs.
 */
using System;

using System.Diagnostics;

namespace A {
    class VSJ : HTJ {
        IOSImageCompressManger service;
        KPC completed;

        public VSJ(IOSImageCompressManger service, KPC completed, object state)
            : base(null, state) {
            this.service = service;
            this.completed = completed;
        }

        protected override bool I(object state) {
            int count = 0;

            try {

                Trace.WriteLine(WTJ.I(16505));
                int threshold = 0;
                // gh runs up to 6 times, with a 400 ms wait after each empty result, so about 2.4
                // s in all before the loop gives up.
                while (count == 0) {
                    Trace.WriteLine(AUJ.I(WTJ.I(16558), threshold.ToString()));

                    count = service.compressEx.gh();
                    if (count == 0) {
                        System.Threading.Thread.Sleep(400);

                        threshold++;

                        if (threshold > 5) {
                            break;
                        }
                    }
                }

                // 성공.
                SC = IHK.CompleteRecovery;

                Trace.WriteLine(WTJ.I(16603));
            }
            // 실패.
            catch (Exception ex) {
                SC = IHK.FailRecovery;
                this.CB = ex.Message;
            }

            // An empty list still counts as success, and the callback then gets the status with a
            // count of 0.
            if (completed != null) {
                completed(this, new LPC(SC, count));
            }

            return SC == IHK.CompleteRecovery;
        }

        public override void AB() {
            // Raises the stop flag that the compress loops check.
            service.compressEx.I();

            base.AB();
        }
    }
}
