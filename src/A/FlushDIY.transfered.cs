using A;
using System;
using System.IO;
using System.Data.SQLite;
using System.Collections.Generic;

using System.Collections;

namespace A
{
    /// <summary>
    /// Backs a connected device up to a local folder, then copies the device's databases and media
    /// files out of that backup under the data root.
    /// </summary>
    internal class KYX:QYX,IDisposable
	{
        private OJV device;
        private DYX deviceHelper;
        private XJN syncResult;
        private object syncLock = new object();
        /// <summary>
        /// Each key is a file path relative to the device's backup folder; each value is where that
        /// file is copied under DataRoot.
        /// </summary>
        private Dictionary<string, string> databaseFiles = new Dictionary<string, string>()
        {
            {HEX.I(250),HEX.I(18436)}, 
            {HEX.I(18457),HEX.I(18538)},
            {HEX.I(18603),HEX.I(18684)},
            {HEX.I(18761),HEX.I(18842)},
            {HEX.I(18893),HEX.I(18974)},
            {HEX.I(19027),HEX.I(19108)},
        };
        private string backupPath = string.Empty;
        private string restorePath = string.Empty;
        public KYX(OJV connectedDevice)
        {
            device = connectedDevice;
            deviceHelper = new DYX(device);
        }
        /// <summary>
        /// Static, so every instance shares this list; QL deletes every folder listed here,
        /// including ones added by other instances.
        /// </summary>
        static List<string> backupDirectories = new List<string>();
        /// <summary>
        /// The finalizer passes false, so only an explicit Dispose deletes the recorded backup
        /// folders.
        /// </summary>
        ~KYX()
        {
            VL(false);
        }
        public void Dispose()
        {
            VL(true);
            GC.SuppressFinalize(this);
        }
        protected void VL(bool disposing)
        {
            if (disposing)
            {
                QL();
            }
        }
        /// <summary>
        /// Returns the sync handle, or a null handle if starting the sync throws before one is ever
        /// assigned; the failure is only logged.
        /// </summary>
        public XJN DL(ZALRELIN.Device.SyncCompletedHandler handler, string sourcePath, string targetPath)
        {
            try
            {
                backupPath = sourcePath;
                restorePath = targetPath;
                syncResult = YGX.I(device.ZW, sourcePath, targetPath, handler, RKX.I);
            }
            catch (Exception ex)
            {
                JKN.I(EEX.I(HEX.I(17141), ex.Message), MKN.DL);
            }
            return syncResult;
        }
		public XJN I(ZALRELIN.Device.SyncCompletedHandler handler, string path)
		{
			backupPath = path;
			// The result is not checked, so the sync still starts when the device info file could
			// not be written.
			WriteDeviceInfo(path);
			XJN result = YGX.I(this.device.ZW, path, handler, RKX.I);
            return result;
		}
        public XJN I(ZALRELIN.Device.SyncCompletedHandler handler, string path, WYX options, string[] domains, object state, bool primaryFlag = true, bool secondaryFlag = true)
		{
            backupPath = path;
			this.WriteDeviceInfo(path);
            XJN result = YGX.I(this.device.ZW, ((GSP)this.device.AW).VH.Major, path, handler, state, domains, options, primaryFlag, secondaryFlag);
            return result;
		}
		public int LL(ZALRELIN.Device.SyncCompletedHandler handler, object state)
		{
            XJN sync = YGX.DL(this.device.ZW, handler, state);
            // Waits on the sync with -1, which blocks the calling thread until the sync completes.
            XAN result = sync.HB(-1);
            return result.ErrorCode;
		}
		public YMN Z(ZALRELIN.Device.SyncCompletedHandler handler, string path, bool deleteAfterSync, string[] domains, object state)
		{
			// Runs only when the whole task reports PRN.I, so with deleteAfterSync set the
			// device's backup folder is removed after FinishBackup has copied from it.
			ZALRELIN.Device.SyncCompletedHandler completed = (sender, e) =>
			{
                if (e.Result == PRN.I)
                {
                    if (deleteAfterSync)
                    {
                        string devicePath = KEN.I(path, (this.device.ZW.I));
                        bool deleted = DeleteDirectory(devicePath);
                    }
                }
            };
            // The local handler is combined first, so it runs before the caller's handler.
            completed = AFX.I(Delegate.Combine(completed, handler));
            XJN sync = this.I(null, path, null, domains, state, true, true);
            // FinishBackup is the continuation run on this task when the sync finishes.
            YMN task = new YMN(new OMN(this.FinishBackup), sync, completed, RKX.I);
			return task;
		}
        public void QL()
        {
            string directory;
            // A failure on one folder is swallowed so the rest are still deleted.
            lock (KYX.backupDirectories)
            {
            foreach (var entry in KYX.backupDirectories)
            {
                directory = entry;
                try
                {
                    if (Directory.Exists(directory))
                    {
                        DirectoryInfo info = new DirectoryInfo(directory);
                        info.Delete(true);
                    }
                }
                catch
                {
                }
            }
            }
        }
        public bool WL(string path)
        {
            return YGX.I(path);
        }
        public string BL(BYX mode)
        {
            try
            {
                string path = CEX.I;
                switch (mode)
                {
                    // Mode 0 creates the backup folder if needed; BYX.DL only looks up an existing
                    // folder and returns CEX.I when it is missing.
                    case 0:
                        {
                            path = this.GetBackupDirectory();
                            break;
                        }
                    case BYX.DL:
                        {
                            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), HEX.I(17186));
                            bool exists = Directory.Exists(path);
                            if (!exists)
                            {
                                JKN.I(HEX.I(17251), MKN.DL);
                                string empty = CEX.I;
                                return empty;
                            }
                            break;
                        }
                }
                return path;
            }
            catch (Exception ex)
            {
                JKN.I(HEX.I(17308), ex);
            }
            return CEX.I;
        }
        
        
		/// <summary>
		/// Copies only when the sync succeeded, or was cancelled with error code 0, so a partial
		/// backup is still harvested after a clean cancel; any other ending is a failure.
		/// </summary>
		private bool FinishBackup(YMN task, object state)
		{
			try
			{
				XJN sync = JFX.I(state);
				task.BB(sync);
				XAN result = sync.HB(-1);
				bool succeeded = result.IsSuccessCompleted || (result.Cancelled && result.ErrorCode == 0);
                if (succeeded)
				{
					// Records the path once, so Dispose later deletes it.
					lock (KYX.backupDirectories)
					{
						if (!KYX.backupDirectories.Contains(backupPath))
						{
							KYX.backupDirectories.Add(backupPath);
						}
					}
					
					string devicePath = KEN.I(backupPath, (this.device.ZW.I));
		
					// The media copy result does not change the returned value; it is only logged.
					succeeded &= this.CopyDatabaseFiles(devicePath);
					bool copied = this.CopyMediaFiles(devicePath);
					if (!copied)
					{
						JKN.I(SKX.I(HEX.I(17339), succeeded), MKN.DL);
					}
				}
				((KMN)task).YB(succeeded);
				return succeeded;
			}
			catch (Exception ex)
			{
				((KMN)task).YB(ex);
				return false;
			}
		}
		private string DataRoot
		{
			get
			{
				return KEN.I(BIV.I, this.device.ZW.I, HEX.I(17400));
			}
		}
		/// <summary>
		/// Returns the roaming application data folder, or an empty string if reading device space
		/// throws.
		/// </summary>
		private string GetAppDataPath()
		{
			try
			{
				long deviceSpace = this.device.QW.QA.DL;
				string path = string.Empty;
				string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				path = appData;
				return path;
			}
			catch (Exception ex)
			{
				JKN.I(HEX.I(17427), ex);
			}
			return string.Empty;
		}
		private string GetBackupDirectory()
		{
			string directory = this.GetAppDataPath();
			if (string.IsNullOrEmpty(directory))
			{
				JKN.I(HEX.I(17456), MKN.DL);
				return string.Empty;
			}
			directory = Path.Combine(directory, HEX.I(17561));
			string subDirectory = Path.Combine(directory, HEX.I(17576));
			try
			{
				// When creating the folder fails, the code falls back to a second path built from
				// it, clears that path and creates it again; if this also fails the method returns
				// an empty string.
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}
			}
			catch (Exception)
			{
				try
				{
					JKN.I(LKX.I(HEX.I(17593), directory, HEX.I(17620)), MKN.DL);
					directory = EEX.I(directory, HEX.I(17649));
					if (Directory.Exists(directory))
					{
						Directory.Delete(directory, true);
					}
					DirectoryInfo created = Directory.CreateDirectory(directory);
				}
				catch (Exception ex)
				{
					directory = string.Empty;
					JKN.I(EEX.I(HEX.I(17652), ex.Message), MKN.DL);
				}
			}
			JKN.I(EEX.I(HEX.I(17691), directory), (MKN)4);
			return directory;
		}
        /// <summary>
        /// Copies each mapped database that exists in the backup; a missing or failing file is
        /// logged and skipped, so the method returns true even when nothing was copied.
        /// </summary>
        bool CopyDatabaseFiles(string devicePath)
		{
			try
			{
				foreach (var entry in databaseFiles)
				{
					try
					{
						string source = KEN.I(devicePath, entry.Key);
						bool exists = File.Exists(source);
						if (exists)
						{
							string target = KEN.I(this.DataRoot, entry.Value);
							string targetDirectory = Path.GetDirectoryName(target);
							bool directoryExists = Directory.Exists(targetDirectory);
							if (!directoryExists)
							{
								try
								{
									Directory.CreateDirectory(targetDirectory);
								}
								catch (Exception createError)
								{
									JKN.I(EEX.I(HEX.I(17720), createError.Message), MKN.DL);
								}
							}
							// Overwrites any earlier copy at the target.
							File.Copy(source, target, true);
						}
						else
						{
							JKN.Z(EEX.I(HEX.I(17793), source), MKN.DL);
						}
					}
					catch (Exception copyError)
					{
						JKN.I(WKX.I(HEX.I(17824), entry.Key, HEX.I(15489), copyError.Message), MKN.DL);
					}
				}
				return true;
			}
			catch
			{
			}
			return false;
		}
		/// <summary>
		/// Reads the media list from the manifest database in the media root, then copies each
		/// listed file out of the backup.
		/// </summary>
		private bool CopyMediaFiles(string devicePath)
		{
			try
			{
				string mediaRoot = KEN.I(this.DataRoot, HEX.I(17851));
				string manifestPath = KEN.I(this.DataRoot, HEX.I(17851), HEX.I(17858));
				// Without the manifest there is nothing to map hashed names to, so the copy is
				// skipped and false is returned.
				bool missing = !File.Exists(manifestPath);
				if (missing)
				{
					JKN.I(
                        EEX.I(HEX.I(17871), manifestPath),
                        MKN.DL);
					return false;
				}
				using (CSV database = ANV.I(device.ZW, manifestPath))
				{
					IList<string> entries = database.PL();
					if (entries != null)
					{
						// The entry list is stored on the device so it can be used later.
						this.device.TL.I = entries;
						IEnumerator<string> enumerator = entries.GetEnumerator();
						try
						{
							while (enumerator.MoveNext())
							{
								string entry = enumerator.Current;
								try
								{
									if (string.IsNullOrEmpty(entry))
									{
										continue;
									}
									// The backup stores each file under a hash of its cleaned
									// path, so the same hash is rebuilt here to find the source
									// file.
									string hashSource = EEX.I(HEX.I(17952), entry.Replace(HEX.I(17977), string.Empty).Replace(HEX.I(18004), string.Empty).Replace(HEX.I(18029), string.Empty));
									string hashedName = VEX.WL(hashSource);
									string sourceFile = KEN.I(devicePath, hashedName);
									if (!File.Exists(sourceFile))
									{
										continue;
									}
									string relativePath = KEN.Z(entry, ' ');
                                    string[] parts = relativePath.Split(new string[]
                                {
                                    HEX.I(18034)
                                }, StringSplitOptions.RemoveEmptyEntries);
                                    
									// An entry must split into exactly two parts; the second part
									// is the relative path that is kept.
									if (KEX.I(parts) != 2)
									{
										continue;
									}
									relativePath = parts[1];
									string fileName = Path.GetFileName(relativePath);
									if (string.IsNullOrEmpty(fileName))
									{
										continue;
									}
									// The extension comes from the whole entry, and the file name
									// is a hash of the relative path, so two entries with the same
									// path map to the same target.
									string extension = Path.GetExtension(entry);
									string nameSource = EEX.I(HEX.I(18045), parts[1]);
									string targetName = Path.ChangeExtension(VEX.WL(nameSource), extension);
									string targetSubDirectory = Path.GetDirectoryName(relativePath);
									string targetFile = KEN.I(mediaRoot, targetSubDirectory, targetName);
									string targetDirectory = Path.GetDirectoryName(targetFile);
									bool createDirectory = !Directory.Exists(targetDirectory);
									if (createDirectory)
									{
										DirectoryInfo created = Directory.CreateDirectory(targetDirectory);
									}
									File.Copy(sourceFile, targetFile, true);
								}
								catch
								{
								}
							}
						}
						finally
						{
							if (enumerator != null)
							{
								enumerator.Dispose();
							}
						}
					}
				}
				return true;
			}
			catch
			{
			}
			return false;
		}
		/// <summary>
		/// Returns true also when the folder did not exist.
		/// </summary>
		private bool DeleteDirectory(string path)
		{
			try
			{
				bool exists = Directory.Exists(path);
				if (exists)
				{
					Directory.Delete(path, true);
				}
				return true;
			}
			catch
			{
			}
			return false;
		}
		/// <summary>
		/// Writes the info file once per device folder; an existing file is left as it is and true
		/// is returned.
		/// </summary>
		private bool WriteDeviceInfo(string path)
		{
			bool succeeded = true;
			try
			{
				string deviceDirectory = Path.Combine(path, this.device.AW.JU);
				bool missing = !Directory.Exists(deviceDirectory);
				if (missing)
				{
					DirectoryInfo created = Directory.CreateDirectory(deviceDirectory);
				}
				string infoFile = Path.Combine(deviceDirectory, HEX.I(18094));
				bool exists = File.Exists(infoFile);
				bool result;
				if (exists)
				{
					result = true;
					return result;
				}
				Guid guid = Guid.NewGuid();
				// The GUID, with separators removed and converted to upper case, is used as the
				// target id.
				string targetId = guid.ToString().Replace(HEX.I(2652), string.Empty).ToUpper();
                DateTime now = DateTime.Now;
				string backupDate = string.Format(HEX.I(2690), now);
				FRX info = new FRX();
				info.I(HEX.I(18115), this.device.AW.UF);
				// The same device value is written under two keys.
				info.I(HEX.I(18142), this.device.AW.LC);
				info.I(HEX.I(18165), this.device.AW.LC);
				info.I(HEX.I(18190), targetId);
				info.I(HEX.I(18199), ((GSP)this.device.AW).IMEI);
				info.I(HEX.I(18208), backupDate);
				info.I(HEX.I(18241), this.device.AW.VC);
				info.I(HEX.I(18266), ((GSP)this.device.AW).OSVersion);
				info.I(HEX.I(18297), ((GSP)this.device.AW).SerialNumber);
				info.I(HEX.I(18324), this.device.AW.JU);
				info.I(HEX.I(18359), this.device.AW.JU.ToUpper());
				info.I(HEX.I(18394), HEX.I(18423));
				info.I(infoFile, DMX.I);
			}
			catch (Exception ex)
			{
				JKN.I(EEX.I(HEX.I(3319), ex.Message), MKN.DL);
				succeeded = false;
			}
			return succeeded;
		}
	}
}
