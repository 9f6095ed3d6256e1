/*
 * Background task for the list pass. It runs the compress service's filter and wraps each reported
 * item in a BWF for the caller's callbacks. When the filter returns, it rebuilds the service's al
 * list from the kept items. It passes itself as the progress object, so the filter reports
 * progress and status through this task, and cancelling sets the shared stop flag first.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;

namespace A {
    class WSJ : HTJ {
        HPC itemFound;
        IPC itemProgress;
        IOSImageCompressManger service;

        public WSJ(IOSImageCompressManger service, HPC itemFound, IPC itemProgress, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(completed, state) {
            this.service = service;
            this.itemFound = itemFound;
            this.itemProgress = itemProgress;
        }

        protected override bool I(object state) {
            try {
                Trace.WriteLine(WTJ.I(16652));

                // 대상 리스트를 가져온다.
                List<BWF.AWF> arrQryFile = service.compressEx.I(new USJ(OnItemFound), new TSJ(OnItemProgress), this);

                Trace.WriteLine(WTJ.I(16711));
                // al is cleared only after the filter returns, so when the filter throws, the
                // previous list remains.
                service.al.Clear();

                foreach (BWF.AWF model in arrQryFile) {
                    BWF item = new BWF(service.an, model);
                    service.al.Add(item);
                }
            } catch (Exception ex) {
                Trace.WriteLine(AUJ.I(WTJ.I(16766), ex.Message));
                SC = IHK.FailRecovery;
            }

            // ZE is called on every path, with true only for a complete status.
            ZE(SC == IHK.CompleteRecovery);

            return SC == IHK.CompleteRecovery;
        }

        /// <summary>
        /// BWF를 생성하여 Callback 호출
        /// </summary>
        /// <param name="model"></param>
        private void OnItemFound(BWF.AWF model) {
            // Errors from wrapping or from the callback are only traced, so one bad item does not
            // end the filter loop.
            try {
                BWF item = new BWF(service.an, model);

                if (itemFound != null) {
                    itemFound(item);
                }
            } catch (Exception ex) {
                Trace.WriteLine(AUJ.I(WTJ.I(16819), ex.Message));
            }
        }

        /// <summary>
        /// BWF를 생성하고, 크기와 함께 Callback 호출
        /// </summary>
        /// <param name="size"></param>
        /// <param name="model"></param>
        private void OnItemProgress(long size, BWF.AWF model) {
            // Same handling as OnItemFound, with the size passed through unchanged.
            try {
                BWF item = new BWF(service.an, model);

                if (itemProgress != null) {
                    itemProgress(size, item);
                }
            } catch (Exception ex) {
                Trace.WriteLine(AUJ.I(WTJ.I(16880), ex.Message));
            }
        }

        public override void AB() {
            service.compressEx.I();

            base.AB();
        }

    }
}
