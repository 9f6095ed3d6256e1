/*
 * Lists and deletes media files in one device folder through the device file system and ASJ. The
 * scan stores the file system handle, which the cancel method uses to tell ASJ to stop. The delete
 * fetches the handle again and, when it deleted anything, runs follow-up calls on the same folder.
 */
namespace A {
	using System;
	using System.Threading;
	using ZALRELIN.Device;

	internal class ETJ {
		private const string ThumbnailFolder = "/DCIM/.THMB";
		private XYE device;
		private OYE fileSystem;
		private bool cancelled;
		public ETJ(XYE device) {
			this.device = device;
			this.cancelled = false;
		}
		public bool I() {
			this.cancelled = true;
			if (this.fileSystem != null) {
				ASJ.I(this.fileSystem, true);
			}
			return true;
		}
		/// <summary>
		/// Any failure returns an empty list with the error state.
		/// </summary>
		public PTJ I(ISEProgress progress, NPC onFound, OPC onScanning) {
			this.cancelled = false;
			this.fileSystem = this.device.I;
			ASJ.I(this.fileSystem, false);
			PTJ result = new PTJ();
			try {
				progress.OnSEProgress(30);
				result.Clear();
				result = ASJ.I(this.fileSystem, WTJ.I(23189), RubbishFileType.Media, onFound, onScanning, string.Empty);
				progress.OnSEProgress(100);
				progress.SESyncResult = IHK.B;
			} catch (Exception ex) {
				VPK.I(AUJ.I(WTJ.I(23212), ex.Message), UPK.I);
				progress.SESyncResult = IHK.E;
				result.Clear();
			}
			// After the one-second pause, a cancel overrides whatever state was set above.
			Thread.Sleep(1000);
			if (this.cancelled) {
				progress.SESyncResult = IHK.O;
			}
			return result;
		}
		public bool I(PTJ items, ISEProgress progress, NPC onDeleted, OPC onDeleting) {
			bool success = false;
			this.fileSystem = this.device.I;
			this.cancelled = false;
			ASJ.I(this.fileSystem, false);
			bool result;
			try {
				// An empty list returns true before any state is reported.
				if (items.Count <= 0) {
					result = true;
					return result;
				}
				// Progress rises one point every itemsPerStep deletions and stops rising at 98.
				// Example: 250 items give 2; under 100 items it is 0, so every file adds a point.
				int itemsPerStep = items.Count / 100;
				int counter = 0;
				foreach (TPC entry in items) {
					QTJ item = IVJ.I(entry);
					if (onDeleting != null) {
						onDeleting(string.Empty, item);
					}
					if (this.cancelled) {
						break;
					}
					counter++;
					bool deleted = this.fileSystem.DB(item.AB);
					if (deleted) {
						success = true;
					}
					if (deleted && onDeleted != null) {
						onDeleted(this, item);
					}
					if (counter >= itemsPerStep) {
						counter = 0;
						if (progress.SEProgressPercentage < 98) {
							progress.OnSEProgress(progress.SEProgressPercentage + 1);
						}
					}
				}
				progress.OnSEProgress(100);
				if (this.cancelled) {
					progress.SESyncResult = IHK.O;
					success = true;
				} else if (success) {
					// Follow-up calls on the folder run only when something was deleted and no
					// cancel occurred; their errors are ignored.
					try {
						this.fileSystem.EB(WTJ.I(23189));
						this.fileSystem.HB(WTJ.I(23189));
					} catch {
					}
					progress.SESyncResult = IHK.B;
				} else {
					progress.SESyncResult = IHK.E;
				}
			} catch (Exception ex) {
				VPK.I(AUJ.I(WTJ.I(23279), ex.Message), UPK.I);
				progress.SESyncResult = IHK.E;
				success = false;
			}
			return success;
		}
	}
}
