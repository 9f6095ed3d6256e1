/*
 * Lists and deletes system files on a device through a DBF session opened fresh for each call;
 * work proceeds only when BB() on that session returns true. The scan builds its list in one ASJ
 * call and replaces the stored list with it. The delete walks a given list and deletes each item
 * through the session. Both report progress in fixed steps and finish with a cancelled, success or
 * error state.
 */
namespace A {
    using System;
    using ZALRELIN.Device;

    /// <summary>
    /// Finds and deletes system cache files through a DBF session. The ASJ.StopWrite flag is the cancel
    /// signal shared with ASJ.
    /// </summary>
    internal class DTJ {
        private XYE device;
        private PTJ rubbishFiles;
        private bool cancelled;

        public DTJ(XYE device) {
            // Construction clears ASJ.StopWrite, so a new instance starts uncancelled.
            ASJ.StopWrite = false;
            this.cancelled = false;
            this.device = device;
            this.rubbishFiles = new PTJ();
        }

        public bool I() {
            this.cancelled = true;
            // Sets ASJ.StopWrite so that a listing running inside ASJ stops as well.
            ASJ.StopWrite = true;
            return true;
        }

        /// <summary>
        /// Scan. Clearing the stored list also empties the list handed out by the previous scan,
        /// because that same object was returned.
        /// </summary>
        public PTJ I(ISEProgress progress, NPC onFound, OPC onScanning) {
            bool success = true;
            this.cancelled = false;
            ASJ.StopWrite = false;
            this.rubbishFiles.Clear();
            progress.OnSEProgress(10);
            try {
                using (DBF systemFiles = new DBF(this.device)) {
                    // When the session does not open, the cleared list is returned with the error
                    // state.
                    if (systemFiles.BB()) {
                        progress.OnSEProgress(30);
                        this.rubbishFiles = ASJ.I(systemFiles, WTJ.I(488), RubbishFileType.System, onFound, onScanning, WTJ.I(22996));
                        progress.OnSEProgress(80);
                    } else {
                        success = false;
                    }
                }
            } catch (Exception ex) {
                // A failure empties any partial result before the error state is set.
                VPK.I(AUJ.I(WTJ.I(23013), ex.Message), UPK.I);
                success = false;
                this.rubbishFiles.Clear();
            } finally {
                // Reports 90 whether or not the listing succeeded.
                progress.OnSEProgress(90);
            }

            progress.OnSEProgress(100);
            if (this.cancelled) {
                progress.SESyncResult = IHK.O;
            } else if (success) {
                progress.SESyncResult = IHK.B;
            } else {
                progress.SESyncResult = IHK.E;
            }

            return this.rubbishFiles;
        }

        /// <summary>
        /// Deleting an empty list succeeds with nothing to do.
        /// </summary>
        public bool I(PTJ items, ISEProgress progress, NPC onDeleted, OPC onDeleting) {
            bool success = items.Count == 0;
            this.cancelled = false;
            progress.OnSEProgress(10);
            try {
                using (DBF systemFiles = new DBF(this.device)) {
                    if (systemFiles.BB()) {
                        progress.OnSEProgress(30);
                        // Math.Max keeps the step defined for an empty list. Example: 7 items give
                        // step 10 and values 40 to 90, with the seventh staying at 90 because 100
                        // is not below 100.
                        int step = 70 / Math.Max(1, items.Count);
                        int current = 30;
                        foreach (TPC entry in items) {
                            QTJ item = IVJ.I(entry);
                            if (onDeleting != null) {
                                onDeleting(string.Empty, item);
                            }

                            if (this.cancelled) {
                                break;
                            }

                            bool deleted = systemFiles.DB(item.AB);
                            if (deleted) {
                                success = true;
                            }

                            if (deleted && onDeleted != null) {
                                onDeleted(this, item);
                            }

                            if (current + step < 100) {
                                current += step;
                            }

                            progress.OnSEProgress(current);
                        }
                    } else {
                        // A session that does not open fails even an empty list.
                        success = false;
                        VPK.I(WTJ.I(23070), UPK.I);
                    }
                }
            } catch (Exception ex) {
                VPK.I(AUJ.I(WTJ.I(23013), ex.Message), UPK.I);
                success = false;
            }

            // A cancel reports the cancelled state and returns true.
            if (this.cancelled) {
                progress.SESyncResult = IHK.O;
                success = true;
            } else if (success) {
                progress.SESyncResult = IHK.B;
            } else {
                progress.SESyncResult = IHK.E;
            }

            return success;
        }
    }
}
