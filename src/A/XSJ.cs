/*
 * Background task for the batch pass. It prepares the backup folder, turns the chosen items into
 * the service's file records and runs the recompress loop. Each per-file saving is forwarded to
 * the caller wrapped in a BWF. Cancelling sets the shared stop flag before the base cancel runs.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;

namespace A {
    class XSJ : HTJ {
        IPC itemProgress;
        IOSImageCompressManger service;
        IList<MDI> items;
        string backupPath;

        public XSJ(IOSImageCompressManger service, IList<MDI> items, string backupPath, IPC itemProgress, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(completed, state) {
            this.service = service;
            this.itemProgress = itemProgress;
            this.backupPath = backupPath;
            this.items = items;
        }

        /// <summary>
        /// Backup-folder creation is tried first; when it fails nothing is recompressed and the run
        /// fails, since no original could be kept.
        /// </summary>
        protected override bool I(object state) {
            try {
                Trace.WriteLine(WTJ.I(16939));

                // 백업경로 생성을 먼저 시도한다.
                bool bInitBackupPath = service.compressEx.I(backupPath);
                if (!bInitBackupPath) {
                    // Thrown so that the catch below sets the failure status; the exception
                    // message is the backup path.
                    throw new System.IO.IOException(backupPath);
                }

                List<BWF.AWF> arrDesplay = new List<BWF.AWF>();

                // Each MDI is mapped through PVJ.I and its NHB record is collected, in the same
                // order as items.
                foreach (MDI item in items) {
                    BWF model = PVJ.I(item);
                    arrDesplay.Add(model.NHB);
                }

                // The boolean result is ignored; the outcome reaches this task through the status
                // the batch sets on it.
                service.compressEx.I(arrDesplay, new TSJ(OnItemProgress), this);

                Trace.WriteLine(WTJ.I(16990));
            } catch (Exception ex) {
                Trace.WriteLine(AUJ.I(WTJ.I(17035), ex.Message));
                SC = IHK.FailRecovery;
            }

            JC(100);

            ZE(SC == IHK.CompleteRecovery);

            return SC == IHK.CompleteRecovery;
        }

        /// <summary>
        /// BWF를 생성하고, 크기와 함께 Callback 호출
        /// </summary>
        /// <param name="size"></param>
        /// <param name="model"></param>
        private void OnItemProgress(long size, BWF.AWF model) {
            // Errors are only traced, so the batch keeps going.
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
