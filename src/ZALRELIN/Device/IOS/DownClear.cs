/*
 * Finds leftover incomplete downloads under the device's /Downloads folder through the AFC file
 * service, deletes them, then empties the download database. A caller first runs
 * StatrScanDownRubbish to get a RubbishFileList and then passes that list, or part of it, to
 * DelDownRubbishes. Both methods fetch the device file service on first use and keep it in a
 * field. SetCancel, which can be called from another thread, reads that same field to set bCancel
 * and tell the helper to stop writing. After deletion, unless cancelled, ClearDownloadsDb copies
 * the database to a per-device PC folder, deletes its rows, copies it back and removes the local
 * copy.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Data.SQLite;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.SpaceClean;


namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 清理无用的下载文件
    /// </summary>
    class DownClear
    {
        /// <summary>
        /// Builds &lt;GetCleanDir()&gt;\&lt;UDID&gt;\Down as the local working folder, creating its
        /// parent and then itself when it is absent, and fixes Downdbpath as the database copy
        /// inside it.
        /// </summary>
        public DownClear(AMDevice dev)
        {
            iphonedev = dev;
            Downrubbishlist = new RubbishFileList();
            bCancel = false;

            string tmpDir = BackupAndRestore.GetCleanDir() + "\\" + iphonedev.UDID + "\\Down";
            if (!Directory.Exists(tmpDir))
            {
                string TempDir = Path.GetDirectoryName(tmpDir);
                Directory.CreateDirectory(TempDir);
                Directory.CreateDirectory(tmpDir);
            }
            Downdbpath = Path.Combine(tmpDir, extfilename);
        }
        /// <summary>
        /// Database file name, passed to the scan helper together with the /Downloads root and used
        /// for the local copy.
        /// </summary>
        private const string extfilename = "downloads.28.sqlitedb";

        private AMDevice iphonedev;
        private RubbishFileList Downrubbishlist;
        /// <summary>
        /// Null until the first scan or delete fetches it from the device; it is then reused by
        /// later calls and by SetCancel.
        /// </summary>
        private AFCFileService filesystem;

        private String Downdbpath;
        private bool bCancel;

     

        /// <summary>
        /// 专用线程取消
        /// </summary>
        /// <returns></returns>
        public bool SetCancel()
        {
            // Besides setting the flag, this tells the helper to stop writing on the shared file
            // service, so a transfer running on another thread can stop. Before any scan or delete
            // there is no service yet, and only the flag is set.
            bCancel = true;

            if (filesystem != null)
            {
                AFCFileServiceRubbishHelper.SetStopWriteFile(filesystem, true);
            }

            return true;
        }

        /// <summary>
        /// 开始扫描无用的下载缓存
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="OnRubbishFile"></param>
        /// <returns></returns>
        public RubbishFileList StatrScanDownRubbish(ISEProgress progress,
            CleanContentChangedHandler OnRubbishFile,
            CleaningItemChangedHandler showChange)
        {
            Loger.WriteLine("DownClear  start Scan Downrubbish", LogLevel.ZALRELIN_DEBUG);
            
            // Each run clears a cancel left over from an earlier run and re-enables writing on the
            // file service.
            bCancel = false;
            if (filesystem == null)
            {
                filesystem = iphonedev.FileService;
            }
            AFCFileServiceRubbishHelper.SetStopWriteFile(filesystem, false);
            Downrubbishlist.Clear();
            try
            {
                // Progress jumps to 30 before the single helper call and to 100 after it.
                progress.OnSEProgress(30);

                // The helper returns a new list that replaces the cleared one; the callbacks are
                // passed through so it can report each file it finds.
                Downrubbishlist = AFCFileServiceRubbishHelper.GetRubbishFiles(filesystem, "/Downloads", RubbishFileType.IncompleteDownloads, OnRubbishFile, showChange,extfilename);

                progress.OnSEProgress(100);
                progress.SESyncResult = SyncResult.Succeeded;
            }
            catch (Exception e)
            {
                Loger.WriteLine("StatrScanDownRubbish failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);
                // On failure the previous list contents are gone, so an empty list is returned.
                progress.SESyncResult = SyncResult.Failed;
            }

            // The one-second pause comes before the cancel check, so a cancel that arrives during
            // the pause still marks the result Canceled and overrides Succeeded or Failed.
            Thread.Sleep(1000);
            if (bCancel)
            {
                progress.SESyncResult = SyncResult.Canceled;
            }
            return Downrubbishlist;
        }

        /// <summary>
        /// 批量删除下载毁掉文件，支持专用线程
        /// </summary>
        /// <param name="delrubblist"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public bool DelDownRubbishes(RubbishFileList delrubblist, ISEProgress progress, CleanContentChangedHandler contentChanged, CleaningItemChangedHandler showChange)
        {
            Loger.WriteLine("DownClear  start Del Downrubbish", LogLevel.ZALRELIN_DEBUG);
            
            bool bret = false;
            bCancel = false;

            if (filesystem == null)
            {
                filesystem = iphonedev.FileService;
            }
            // bCancel was just set to false, so this re-enables writing for the deletion run.
            AFCFileServiceRubbishHelper.SetStopWriteFile(filesystem, bCancel);

            try
            {
                // An empty list returns false at once and leaves progress and SESyncResult
                // untouched, because no later status step runs.
                if (delrubblist.Count <= 0)
                {
                    return bret;
                }

                // Integer share of 90 for each file. With 4 files each gets 22, giving 22, 44, 66
                // and 88. With more than 90 files the share is 0, so progress stays where it is
                // until the final 100.
                int temp = 90 / delrubblist.Count;
                int progvalue = 0;

                foreach (RubbishFileInfo item in delrubblist)
                {
                    // showChange fires before the cancel check, so the item at which a cancel is
                    // noticed is still announced even though it is not deleted.
                    if (showChange != null)
                        showChange(string.Empty, item);

                    if (bCancel)
                    {
                        break;
                    }

                    // A failed deletion leaves bret unchanged; a single successful deletion is
                    // enough for the method to return true.
                    bool bdel = filesystem.DeleteFile(item.FilePath);
                    if (bdel)
                        bret = true;

                    if (bdel && contentChanged != null)
                    {
                        contentChanged(this, item);
                    }

                    // Keeps the loop below 100; the final 100 is reported after the loop.
                    if (progvalue + temp < 100)
                    {
                        progvalue += temp;
                        progress.OnSEProgress(progvalue);
                    }
                }

                //清理残留的库
                if (!bCancel)
                    ClearDownloadsDb();
            }
            catch (Exception e)
            {
                Loger.WriteLine("DelDownRubbishes failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);
                // An exception in the loop or in the database step reports failure, unless a
                // cancel overrides it below.
                bret = false;
            }

            // 100 is reported on every path except the empty-list return.
            progress.OnSEProgress(100);

            if (bCancel)
            {
                progress.SESyncResult = SyncResult.Canceled;
                //需要强制刷新UI
                bret = true;
            }
            else if (bret)
            {
                progress.SESyncResult = SyncResult.Succeeded;
            }
            else
            {
                progress.SESyncResult = SyncResult.Failed;
            }
            return bret;
        }

        /// <summary>
        /// 删除下载库 /Downloads/downloads.28.sqlitedb
        /// </summary>
        private bool ClearDownloadsDb()
        {
            // Always returns true; failures are only logged.
            bool bret = true;
            SQLiteConnection Conn = null;
            // Device path of the database, whose file name matches extfilename.
            string ipodpath = "/Downloads/downloads.28.sqlitedb";

            try
            {
                //删除可能的空目录
                AFCFileServiceRubbishHelper.DeleteEmptyDirectory(filesystem, "/Downloads", new string[] { "/Downloads" });

                // Copies the device database to Downdbpath. If nothing arrives locally, the method
                // returns before closing, importing or deleting anything.
                AFCFileServiceRubbishHelper.ExportFileToPC(filesystem, ipodpath, Downdbpath);

                if (!File.Exists(Downdbpath))
                {
                    return bret;
                }

                string strsql = string.Empty;
                // If the file cannot be opened, no rows are deleted, but the file is still copied
                // back and removed below.
                if (SQLiteHelper.OpenSQLite(Downdbpath, out Conn))
                {
                    //清空数据
                    strsql = "delete from asset";
                    // Seven tables are emptied with separate statements, in a fixed order.
                    SQLiteHelper.ExceSQLite(Conn, strsql);

                    strsql = "delete from client";
                    SQLiteHelper.ExceSQLite(Conn, strsql);

                    strsql = "delete from download";
                    SQLiteHelper.ExceSQLite(Conn, strsql);

                    strsql = "delete from download_policy";
                    SQLiteHelper.ExceSQLite(Conn, strsql);

                    strsql = "delete from download_state";
                    SQLiteHelper.ExceSQLite(Conn, strsql);

                    strsql = "delete from finished_download";
                    SQLiteHelper.ExceSQLite(Conn, strsql);

                    strsql = "delete from persistent_download";
                    SQLiteHelper.ExceSQLite(Conn, strsql);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("ClearDownloadsDb failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);
            }

            // Closing comes before the import so the edited file is complete on disk when it is
            // sent back.
            SQLiteHelper.CloseSQLite(Conn);
            // Runs even after an exception above, so whatever state the local file is in is copied
            // back over the device path.
            AFCFileServiceRubbishHelper.ImportFileToDev(filesystem, Downdbpath, ipodpath);
            try
            {
                // The local copy is removed every time this point is reached; a failed delete is
                // only logged.
                File.Delete(Downdbpath);
            }
            catch (Exception e)
            {
                Loger.WriteLine("ClearDownloadsDb Delete " + Downdbpath + " failed :" + e.Message, LogLevel.ZALRELIN_DEBUG);
            }
            
            return bret;
        }
    }
}
