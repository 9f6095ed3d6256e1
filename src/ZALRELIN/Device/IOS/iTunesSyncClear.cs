/*
 * Finds and deletes files that an iOS device holds from iTunes sync and the camera roll but that
 * its own databases do not list. A scan copies MediaLibrary.sqlitedb and Photos.sqlite, each with
 * its -shm and -wal files, into a local temp folder. It then walks several device folders over the
 * AFC file service and matches their files against paths queried from those copies. Music files
 * with no matching row, and photo-area files matching no photo path, are marked as rubbish. Every
 * file in /iTunes_Control/Sync and every item the /PublicStaging scan yields are marked without
 * any check. The filesystem field set by a scan is reused by the delete and by SetCancel, and
 * bCancel ends loops early and turns the result into UserStop.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.IO;
    using ZALRELIN;
    using ZALRELIN.Common;
    using ZALRELIN.Common.Data;
    using ZALRELIN.Device;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Device.IOS.SpaceClean;

    internal class iTunesSyncClear
    {
        private AMDevice device;
        /// <summary>
        /// This is a local folder under the clean directory, named by the device UDID, that
        /// receives the database copies during a scan.
        /// </summary>
        private string tempdir;
        private RubbishFileList iTunesSynclist;
        private bool bCancel;
        /// <summary>
        /// Each scan assigns this from the device's FileService. DeliTunesSyncRubblistes and
        /// SetCancel reuse it.
        /// </summary>
        private AFCFileService filesystem;
        /// <summary>
        /// Each music item's path is built from its base location path and its item_extra location.
        /// With the left joins, a missing base_location or item_extra row makes the concatenation
        /// NULL in SQLite.
        /// </summary>
        public static string SQL_GET_MUSIC_IOS5_6_7 = @"select   b.[path]||'/'||c.[location] AS FilePath 
                                                from  item a left join  base_location b on a.base_location_id = b.base_location_id left join 
                                                item_extra c on a.[item_pid] = c.[item_pid]";
        /// <summary>
        /// The scan drops a leading slash from these values and compares them with device paths
        /// that have also lost their leading slash.
        /// </summary>
        public static string SQL_GET_PHOTO_IOS5_6_7 = @"select   [ZDIRECTORY]||'/'||[ZFILENAME] AS FilePath
                                         from  ZGENERICASSET";

        public iTunesSyncClear(AMDevice dev)
        {
            this.device = dev;
            this.iTunesSynclist = new RubbishFileList();
            this.bCancel = false;

            string itemp = BackupAndRestore.GetCleanDir() + @"\" + this.device.UDID + @"\itunestemp";
            this.tempdir = itemp;
            // Both the per-device parent and the itunestemp folder are created if the folder is
            // missing; each scan then wipes and recreates it.
            if (!Directory.Exists(this.tempdir))
            {
                string p = Path.GetDirectoryName(this.tempdir);
                Directory.CreateDirectory(p);
                Directory.CreateDirectory(this.tempdir);
            }
        }

        public bool SetCancel()
        {
            this.bCancel = true;
            // Before the first scan or delete this field is null, so only bCancel is set.
            if (this.filesystem != null)
            {
                AFCFileServiceRubbishHelper.SetStopWriteFile(this.filesystem,true );
            }
            return true;
        }

        /// <summary>
        /// Runs sqltext against the local database copy at dbPath and turns the first column of
        /// each row into an item. The item's name and size come from the device file service, so
        /// filesystem must already be set. Each item is passed to showChange, and a cancel stops
        /// the loop after the current row has been added. A missing file gives an empty list; any
        /// exception is logged and the items gathered so far are returned.
        /// </summary>
        private List<RubbishFileInfo> GetSQLFiles(string dbPath, string sqltext, CleaningItemChangedHandler showChange)
        {
            List<RubbishFileInfo> filelist = new List<RubbishFileInfo>();
            try
            {
                if (File.Exists(dbPath))
                {
                    using (DataTable dt = GetTableData(dbPath, sqltext))
                    {
                        if ((dt != null) && (dt.Rows.Count > 0))
                        {
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                DataRow R = dt.Rows[i];
                                string dfpath = R[0].ToString();
                                AFCFileInfo dfinfo = this.filesystem.GetFileInfo(dfpath);
                                RubbishFileInfo rInfo = new RubbishFileInfo();
                                rInfo.FileName = dfinfo.Name;
                                rInfo.FilePath = dfpath;
                              
                                rInfo.FileType = RubbishFileType.iPhoneReport;
                                rInfo.FileSize = dfinfo.Length;
                                filelist.Add(rInfo);
                                if (showChange != null)
                                {
                                    showChange(null, rInfo);
                                }
                                if (this.bCancel)
                                {
                                    break;
                                }
                            }
                        }
                    
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("iTunesSync Scan Music failed: " + ex.Message, LogLevel.Errors);
            }
            return filelist;
        }

        public RubbishFileList StartScaniTunesSync(ISEProgress progress, CleanContentChangedHandler OnRubbishFile, CleaningItemChangedHandler showChange)
        {
            Loger.WriteLine("iTunesSyncClear  start Scan iTunesSync", LogLevel.Errors); 
            bool bSuccess = true;
            // The list object is reused across scans, so its items and total size are reset here.
            this.iTunesSynclist.Clear();
            this.iTunesSynclist.TotalFileSize = 0;
            this.filesystem = this.device.FileService;
            AFCFileServiceRubbishHelper.SetStopWriteFile(this.filesystem, false); 
            this.bCancel = false;
            try
            {
                // The temp folder is emptied so that no database copies from an earlier scan
                // remain. Failures here are ignored.
                if (Directory.Exists(this.tempdir))
                {
                    Directory.Delete(this.tempdir, true);
                }
                Directory.CreateDirectory(this.tempdir);
            }
            catch
            {
            }
            try
            {
                string musics = Path.Combine(this.tempdir, "MediaLibrary.sqlitedb");
                string musics1 = Path.Combine(this.tempdir, "MediaLibrary.sqlitedb-shm");
                string musics2 = Path.Combine(this.tempdir, "MediaLibrary.sqlitedb-wal");
                // Each database is copied together with its -shm and -wal files. In SQLite's
                // write-ahead-log mode, the -wal file holds committed changes not yet written into
                // the main file, and a local open only sees those changes if that file is present
                // beside it.
                AFCFileServiceRubbishHelper.ExportFileToPC(filesystem, "/iTunes_Control/iTunes/MediaLibrary.sqlitedb", musics);
                AFCFileServiceRubbishHelper.ExportFileToPC(filesystem, "/iTunes_Control/iTunes/MediaLibrary.sqlitedb-shm", musics1);
                AFCFileServiceRubbishHelper.ExportFileToPC(filesystem, "/iTunes_Control/iTunes/MediaLibrary.sqlitedb-wal", musics2);
                Loger.WriteLine("StartScaniTunesSync  complete Export MediaLibrary.sqlitedb ", LogLevel.Errors);


                string phots = Path.Combine(this.tempdir, "Photos.sqlite");
                string phots1 = Path.Combine(this.tempdir, "Photos.sqlite-shm");
                string phots2 = Path.Combine(this.tempdir, "Photos.sqlite-wal");
                AFCFileServiceRubbishHelper.ExportFileToPC(filesystem, "/PhotoData/Photos.sqlite", phots);
                AFCFileServiceRubbishHelper.ExportFileToPC(filesystem, "/PhotoData/Photos.sqlite-shm", phots1);
                AFCFileServiceRubbishHelper.ExportFileToPC(filesystem, "/PhotoData/Photos.sqlite-wal", phots2);
                Loger.WriteLine("StartScaniTunesSync  complete Export Photos.sqlitedb ", LogLevel.Errors);

                string afc_musicPath = "/iTunes_Control/Music";
                #region  Show
                // Each Show region sends showChange a size-0 placeholder naming the folder about
                // to be walked. The placeholder is never added to the result list.
                RubbishFileInfo Itemp = new RubbishFileInfo();
                Itemp.FileName = Path.GetFileName(afc_musicPath);
                Itemp.FilePath = afc_musicPath;
                Itemp.FileType = RubbishFileType.iPhoneReport;
                Itemp.FileSize = 0;
                if (showChange != null)
                {
                    showChange(string.Empty, Itemp);
                }
                #endregion
                string[] iphoneMusicFiles = AFCFileServiceRubbishHelper.GetDirectoriesAllFiles(this.filesystem, afc_musicPath, null, null, showChange);
                Loger.WriteLine("StartScaniTunesSync  complete GetDirectoriesAllFiles /iTunes_Control/Music, Files count is: " + iphoneMusicFiles.Length.ToString(), LogLevel.Errors);
                // The five folder walks and the PublicStaging scan take progress from 5 to 30 in
                // steps of 5; the per-file loops share the remaining 70.
                progress.OnSEProgress(5);
                string afc_SyncPath = "/iTunes_Control/Sync";
                #region  Show
                Itemp = new RubbishFileInfo();
                Itemp.FileName = Path.GetFileName(afc_SyncPath);
                Itemp.FilePath = afc_SyncPath;
                Itemp.FileType = RubbishFileType.iPhoneReport;
                Itemp.FileSize = 0;
                if (showChange != null)
                {
                    showChange(string.Empty, Itemp);
                }
                #endregion
                string[] iphoneSyncFiles = AFCFileServiceRubbishHelper.GetDirectoriesAllFiles(this.filesystem, afc_SyncPath, null, null, showChange);
                Loger.WriteLine("StartScaniTunesSync  complete GetDirectoriesAllFiles /iTunes_Control/Sync, Files count is: " + iphoneSyncFiles.Length.ToString(), LogLevel.Errors);
                progress.OnSEProgress(10);
                string afc_DCIM = "/DCIM";
                #region  Show
                Itemp = new RubbishFileInfo();
                Itemp.FileName = Path.GetFileName(afc_DCIM);
                Itemp.FilePath = afc_DCIM;
                Itemp.FileType = RubbishFileType.iPhoneReport;
                Itemp.FileSize = 0;
                if (showChange != null)
                {
                    showChange(string.Empty, Itemp);
                }
                #endregion
                // DCIM and PhotoStreamsData pass the same .MISC and .THMB names to the walk. Their
                // files join pathlists for matching against the photo database.
                string[] iphoneDCIMFiles = AFCFileServiceRubbishHelper.GetDirectoriesAllFiles(this.filesystem, afc_DCIM, new string[] { ".MISC", ".THMB" }, null, showChange);
                Loger.WriteLine("StartScaniTunesSync  complete GetDirectoriesAllFiles /DCIM, Files count is: " + iphoneDCIMFiles.Length.ToString(), LogLevel.Errors);
                progress.OnSEProgress(15);
                List<string> pathlists = new List<string>();
                pathlists.AddRange(iphoneDCIMFiles);

                string afc_PSPath = "/PhotoStreamsData";
                #region  Show
                Itemp = new RubbishFileInfo();
                Itemp.FileName = Path.GetFileName(afc_PSPath);
                Itemp.FilePath = afc_PSPath;
                Itemp.FileType = RubbishFileType.iPhoneReport;
                Itemp.FileSize = 0;
                if (showChange != null)
                {
                    showChange(string.Empty, Itemp);
                }
                #endregion
                string[] iphonePSFiles = AFCFileServiceRubbishHelper.GetDirectoriesAllFiles(this.filesystem, afc_PSPath, new string[] { ".MISC", ".THMB" }, null, showChange);
                Loger.WriteLine("StartScaniTunesSync  complete GetDirectoriesAllFiles /PhotoStreamsData, Files count is: " + iphonePSFiles.Length.ToString(), LogLevel.Errors);
                progress.OnSEProgress(20);
                pathlists.AddRange(iphonePSFiles);

                List<string> oExtensNames = new List<string>();
                string afc_VPath = "/PhotoData";

                #region  Show
                Itemp = new RubbishFileInfo();
                Itemp.FileName = Path.GetFileName(afc_VPath);
                Itemp.FilePath = afc_VPath;
                Itemp.FileType = RubbishFileType.iPhoneReport;
                Itemp.FileSize = 0;
                if (showChange != null)
                {
                    showChange(string.Empty,Itemp);
                }
                #endregion
                // PhotoData passes an empty array and a list of image and video extensions to the
                // walk; its files also go into pathlists.
                string[] vfiles = AFCFileServiceRubbishHelper.GetDirectoriesAllFiles(this.filesystem, afc_VPath, oExtensNames.ToArray(), new string[] { ".jpg",".png",".jpeg",".bmp",".gif",".mp4",".mov",".avi" }, showChange);
                Loger.WriteLine("StartScaniTunesSync  complete GetDirectoriesAllFiles /PhotoData, Files count is: " + vfiles.Length.ToString(), LogLevel.Errors);
                progress.OnSEProgress(25);
                pathlists.AddRange(vfiles);
                string afc_PublicStaging = "/PublicStaging";
                #region  Show
                Itemp = new RubbishFileInfo();
                Itemp.FileName = Path.GetFileName(afc_PublicStaging);
                Itemp.FilePath = afc_PublicStaging;
                Itemp.FileType = RubbishFileType.iPhoneReport;
                Itemp.FileSize = 0;
                if (showChange != null)
                {
                    showChange(string.Empty, Itemp);
                }
                #endregion
                // PublicStaging files come back already as rubbish items from the helper, which is
                // given OnRubbishFile. They are added to the result without any database check.
                RubbishFileList psfiles = AFCFileServiceRubbishHelper.GetRubbishFiles(filesystem,afc_PublicStaging, RubbishFileType.iPhoneReport, OnRubbishFile, showChange,string.Empty );
                Loger.WriteLine("StartScaniTunesSync  complete GetDirectoriesAllFiles /PublicStaging, Files count is: " + psfiles.Count, LogLevel.Errors);
                this.iTunesSynclist.AddRange(psfiles);
                this.iTunesSynclist.TotalFileSize += psfiles.TotalFileSize;
                progress.OnSEProgress(30);
                // filetotalcount includes the PublicStaging files, which no later loop counts, so
                // itemcount cannot reach it. For example, 100 music, 30 photo-area, 4 Sync and 6
                // PublicStaging files give 140, or 0.5 percent each. The three loops reach 134
                // items, which is 30 + 67 = 97, before the final 100. With no files at all,
                // itemprogress stays 0 and no division happens.
                int filetotalcount = iphoneMusicFiles.Length + pathlists.Count + iphoneSyncFiles.Length + psfiles.Count;
                int itemcount = 0;
                double itemprogress = 0;
                if (filetotalcount > 0)
                {
                    itemprogress = (70.00 / (filetotalcount * 1.00));
                }
                int itemstart = 30;
                int SEProgressPercentage = 0;
                try
                {
                    // Without a local copy of the music database the music loop is skipped. No
                    // music file is then marked, and that share of progress is never added.
                    if (File.Exists(musics))
                    {
                        // If GetTableData fails, the exception it rethrows lands in the catch
                        // below, which logs it and skips all music files.
                        using (DataTable mdt = GetTableData(musics, SQL_GET_MUSIC_IOS5_6_7))
                        {
                            foreach (string fpath in iphoneMusicFiles)
                            {
                                // GetFileInfo is called for every music file before its lookup, to
                                // fill the name and size of the item shown and possibly marked.
                                AFCFileInfo fileInfo = this.filesystem.GetFileInfo(fpath);
                                RubbishFileInfo Item = new RubbishFileInfo();
                                Item.FileName = fileInfo.Name;
                                Item.FilePath = fpath;
                                Item.FileType = RubbishFileType.iPhoneReport;
                                Item.FileSize = fileInfo.Length;
                               
                                if (showChange != null)
                                {
                                    showChange(string.Empty , Item);
                                }
                                // The cancel check comes after showChange, so the file shown last
                                // is neither counted nor marked.
                                if (this.bCancel)
                                {
                                    break;
                                }
                                itemcount++;
                                { 
                                    // The row filter is tried first without the leading slash,
                                    // then with the path as listed. For example,
                                    // /iTunes_Control/Music/F00/AB.mp3 is looked up first as
                                    // iTunes_Control/Music/F00/AB.mp3.
                                    string npath = fpath;
                                    if (fpath.StartsWith("/"))
                                    {
                                        npath = fpath.Substring(1);
                                    }
                                    DataRow[] rows = null;
                                    string rowselect = string.Empty;
                                    try
                                    {
                                        // Doubling single quotes keeps a quote inside a file name
                                        // from ending the DataTable.Select string literal.
                                        rowselect = string.Format("FilePath='{0}'", npath.Replace("'", "''"));
                                        rows = mdt.Select(rowselect);
                                        if ((rows == null) || (rows.Length == 0))
                                        {
                                            rows = mdt.Select(string.Format("FilePath='{0}'", fpath.Replace("'", "''")));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Loger.WriteLine("string.Format FilePath= {0} failed: " + ex.Message, LogLevel.Errors);
                                        rowselect = string.Empty;
                                        rows= null;
                                    }
                                   
                                    // When no row matches, the file is marked as rubbish. This
                                    // includes the case where a filter threw and left rows null.
                                    if ((rows == null) || (rows.Length == 0))
                                    {
                                        this.iTunesSynclist.Add(Item);
                                        this.iTunesSynclist.TotalFileSize += fileInfo.Length;
                                        if (OnRubbishFile != null)
                                        {
                                            OnRubbishFile(this, Item);
                                        }
 
                                    }
                                }
                                // Progress comes from the running count across all three loops,
                                // not from this loop alone.
                                SEProgressPercentage = (int)(itemprogress * (1.00 * itemcount));
                                progress.OnSEProgress(itemstart + SEProgressPercentage);
                                
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("iTunesSync Scan Music failed: " + ex.Message, LogLevel.Errors);
                }
               
                SQLiteConnection cnn = null;
                try
                {
                    // Without a photo database copy that opens, no DCIM, photo stream or PhotoData
                    // file is marked, and their progress share is never added.
                    if (File.Exists(phots))
                    {
                        List<string> IPhotoPaths = new List<string>();
                        // A copy that fails to open sets bSuccess false. The photo-area loop then
                        // gets an empty list, and the scan reports Error unless cancelled, even
                        // though music, Sync and PublicStaging items are still returned.
                        bSuccess = SQLiteHelper.OpenSQLite(phots, out cnn);
                        if (bSuccess)
                        {
                            using(SQLiteCommand cmd = new SQLiteCommand(SQL_GET_PHOTO_IOS5_6_7, cnn))
                            {
                                using (SQLiteDataReader odataReader = cmd.ExecuteReader())
                                {
                                    while (odataReader.Read())
                                    {
                                        // NULL paths are skipped. These include rows where either
                                        // the directory or the file name is NULL, since the
                                        // concatenation is then NULL.
                                        if (!odataReader.IsDBNull(0))
                                        {
                                            string itemPath = odataReader.GetString(0);
                                            IPhotoPaths.Add(itemPath);
                                            // Failures while deriving the extra stem are
                                            // swallowed, so one odd row cannot end the read.
                                            try
                                            {
                                                string newPath = string.Empty;
                                                if (itemPath.StartsWith("/"))
                                                {
                                                    newPath = itemPath.Substring(1);
                                                }
                                                else
                                                {
                                                    newPath = itemPath;
                                                }
                                                string newext = string.Empty;
                                                string newPath1 = newPath;
                                                int dotpos = newPath.LastIndexOf('.');
                                                if (dotpos >= 0)
                                                {
                                                    newext = newPath.Substring(dotpos);
                                                    if (!newext.ToLower().Contains(".jpg"))
                                                    {

                                                        newPath1 = newPath.Substring(0, dotpos);
                                                        newPath1 += ".JPG";

                                                    }
                                                    // Besides the full path, its stem without leading
                                                    // slash and extension is added when it differs, so a
                                                    // device file with the same stem but another
                                                    // extension also counts as listed. For example, a
                                                    // row giving /DCIM/100APPLE/IMG_0001.JPG adds
                                                    // DCIM/100APPLE/IMG_0001, which is contained in
                                                    // DCIM/100APPLE/IMG_0001.MOV. A path with no dot
                                                    // adds no stem.
                                                    string newPath2 = newPath.Substring(0, dotpos);
                                                    if (newPath2 != itemPath)
                                                    {
                                                        IPhotoPaths.Add(newPath2);
                                                    }

                                                }

                                            }
                                            catch
                                            { 
                                            
                                            }
                                        }
                                    }
                                    odataReader.Dispose();
                                }
                                    cmd.Dispose();
                            }
                            
                          
                        }
                        // The connection is closed here once reading ends, whether or not it
                        // opened.
                        SQLiteHelper.CloseSQLite(cnn);
                        foreach (string vfpath in bSuccess ? pathlists : new List<string>())
                        {
                            AFCFileInfo fileInfo = this.filesystem.GetFileInfo(vfpath);
                            RubbishFileInfo Item = new RubbishFileInfo();
                            Item.FileName = fileInfo.Name;
                            Item.FileType = RubbishFileType.iPhoneReport;
                            Item.FilePath = vfpath;
                            Item.FileSize = fileInfo.Length;
                          
                            if (showChange != null)
                            {
                                showChange(string.Empty, Item);
                            }
                            if (this.bCancel)
                            {
                                break;
                            }
                            itemcount++;
                            string npath = vfpath;
                            if (vfpath.StartsWith("/"))
                            {
                                npath = vfpath.Substring(1);
                            }
                            // Matching is a case-insensitive substring test against every
                            // collected path, so its cost grows with the number of device files
                            // times the number of database paths.
                            bool isExists = IsExsitPath(IPhotoPaths, npath );
                            if (!isExists)
                            {
                                this.iTunesSynclist.Add(Item);
                                this.iTunesSynclist.TotalFileSize += fileInfo.Length;
                                if (OnRubbishFile != null)
                                {
                                    OnRubbishFile(this, Item);
                                }
                                // Each marked photo-area path is also written to the log.
                                Loger.WriteLine(Item.FilePath, LogLevel.Errors);
                            }
                            SEProgressPercentage = (int)(itemprogress * (1.00 * itemcount));
                            progress.OnSEProgress(itemstart + SEProgressPercentage);
                           
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("iTunesSync Photo failed: " + ex.Message, LogLevel.Errors);
                    SQLiteHelper.CloseSQLite(cnn);
                }
               
                // Every file under /iTunes_Control/Sync is marked without a database check. This
                // loop runs even when the music or photo steps failed.
                foreach (string afc_SyncfilePath in iphoneSyncFiles)
                {
                    AFCFileInfo fileInfo = this.filesystem.GetFileInfo(afc_SyncfilePath);
                    RubbishFileInfo Item = new RubbishFileInfo();
                    Item.FileName = fileInfo.Name;
                    Item.FileType = RubbishFileType.iPhoneReport;
                    Item.FilePath = afc_SyncfilePath;
                    Item.FileSize = fileInfo.Length;
                  
                    if (showChange != null)
                    {
                        showChange(string.Empty, Item);
                    }
                    if (this.bCancel)
                    {
                        break;
                    }
                    itemcount++;
                    this.iTunesSynclist.Add(Item);
                    this.iTunesSynclist.TotalFileSize += fileInfo.Length;
                    if (OnRubbishFile != null)
                    {
                        OnRubbishFile(this, Item);
                    }
                    SEProgressPercentage = (int)(itemprogress * (1.00 * itemcount));
                    progress.OnSEProgress(itemstart + SEProgressPercentage);
                 
                }

                // The temp folder and its database copies are removed only when the scan reaches
                // this point without an exception.
                if (Directory.Exists(this.tempdir))
                {
                    Directory.Delete(this.tempdir, true);
                }
                progress.OnSEProgress(100);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("StartScaniTunesSync failed: " + ex.Message, LogLevel.Errors);
                bSuccess = false;
            }
            System.Threading.Thread.Sleep(1000);
            // A cancel reports UserStop and returns the partly built list, whose TotalCounts is
            // still set below.
            if (this.bCancel)
            {
                progress.SESyncResult = SyncResult.UserStop;
                bSuccess = true;
            }
            else if (bSuccess)
            {
                progress.SESyncResult = SyncResult.Success;
            }
            else
            {
                progress.SESyncResult = SyncResult.Error;
            }
            this.iTunesSynclist.TotalCounts = this.iTunesSynclist.Count;
            return this.iTunesSynclist;
        }

        public bool DeliTunesSyncRubblistes(RubbishFileList rubblist, ISEProgress progress, CleanContentChangedHandler contentChanged, CleaningItemChangedHandler showChange)
        {
            Loger.WriteLine("iTunesSyncClear  start Del iTunesSync", LogLevel.Errors); 
            bool bOk = false;
            bool isDel = false ;
            this.bCancel = false ;
            // The file service left by a scan is reused; it is fetched here only if this object
            // has never scanned.
            if (filesystem == null)
            {
                this.filesystem = this.device.FileService;
            }
            // bCancel was just cleared, so this clears the helper's stop flag for this file
            // service.
            AFCFileServiceRubbishHelper.SetStopWriteFile(filesystem, this.bCancel);
            try
            {
                // An empty list skips all work and ends as Error. A non-empty list ends as Success
                // if any delete succeeded.
                if (rubblist.Count > 0)
                {
                    // Each file gets an integer share of 70 percent, and the Count check above
                    // rules out division by zero. For example, 4 files give 17 each, so progress
                    // goes 47, 64, 81, 98. Above 70 files the share is 0.
                    int itemprogress = 70 / rubblist.Count;
                    int SEProgressPercentage = 30;
                    foreach (RubbishFileInfo Item in rubblist)
                    {
                        if (showChange != null)
                        {
                            showChange(string.Empty,Item);
                        }
                        if (this.bCancel)
                        {
                            break;
                        }
                        isDel = false;
                        // Items with no path are skipped and do not count as deleted.
                        if (!string.IsNullOrEmpty(Item.FilePath))
                        {
                            isDel = filesystem.DeleteFile(Item.FilePath);
                            if (isDel)
                            {
                                bOk = true;
                            }
                        }
                        if (isDel)
                        {
                            if (contentChanged != null)
                            {
                                contentChanged(this, Item);
                            }
                        }
                        if ((SEProgressPercentage + itemprogress) < 100)
                        {
                            SEProgressPercentage += itemprogress;
                        }
                        progress.OnSEProgress(SEProgressPercentage);
                    }
                    // This runs after the loop, including a loop ended by a cancel. /PublicStaging
                    // is removed and recreated, and on devices with a major version below 8
                    // /PhotoData/Thumbnails/V2 is removed. Failures are only logged and do not
                    // change the result.
                    try
                    {
                        filesystem.DeleteDirectory("/PublicStaging");
                        Loger.WriteLine("Complete DeleteDirectory PublicStaging", LogLevel.Errors);
                        filesystem.CreateDirectory("/PublicStaging");
                        Loger.WriteLine("Complete CreateDirectory PublicStaging", LogLevel.Errors);
                        if (device.Info.ProductVersion.Major < 8)
                        {
                            string path = "/PhotoData/Thumbnails/V2";
                            filesystem.DeleteDirectory(path);
                            Loger.WriteLine("Complete DeleteDirectory " + path, LogLevel.Errors);
                        }
                    }
                    catch (Exception ert2)
                    {
                        Loger.WriteLine("Del PublicStaging or V2 Exception failed: " + ert2.Message, LogLevel.Errors);
                    }
                }
                else
                {
                    bOk = false;
                }
                progress.OnSEProgress(100);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("DeliTunesSyncRubblistes failed: " + ex.Message, LogLevel.Errors);
                bOk = false;
            }
           
            // On cancel the return value is left as it is, so it is false if nothing had been
            // deleted, while SESyncResult is UserStop.
            if (this.bCancel)
            {
                progress.SESyncResult = SyncResult.UserStop;
            }
            else if (bOk)
            {
                progress.SESyncResult = SyncResult.Success;
            }
            else
            {
                progress.SESyncResult = SyncResult.Error;
            }
            return bOk;
        }
       
        /// <summary>
        /// Opens the local database through SqliteHelper with tick-based dates and unspecified
        /// DateTimeKind, and returns the whole query result as a DataTable. Errors are logged with
        /// their full text and rethrown to the caller.
        /// </summary>
        public static DataTable GetTableData(string dbFile, string sql)
        {
            try
            {
                using (SqliteHelper helper = new SqliteHelper(dbFile, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified))
                {
                    return helper.ExecuteDataTable(sql);
                }
            }
            catch (Exception ex)
            { 
                Loger.WriteLine(string.Format("iTunesDB GetTableData Error: {0} ", ex.ToString()), LogLevel.Errors);
                throw ex;
            }
        }

        /// <summary>
        /// Returns true when any collected path occurs, ignoring case, anywhere inside cmppath. For
        /// example, dcim/100apple/img_0001 matches DCIM/100APPLE/IMG_0001.MOV. An exception is
        /// logged and treated as a match, so the file is kept.
        /// </summary>
        private bool IsExsitPath(List<string> allpaths, string cmppath)
        {
            bool bExists = false;
            try
            {
                foreach (string npath in allpaths)
                {
                    if (cmppath.ToLower().Contains(npath.ToLower()))
                    {
                        bExists = true;
                        break;
                    }
                }
            }
            catch (Exception rpe)
            {
                Loger.WriteLine("IsExsitPath failed: " + rpe.Message, LogLevel.Errors);
                bExists = true;
            }
            return bExists;
        }

 
    }
}
