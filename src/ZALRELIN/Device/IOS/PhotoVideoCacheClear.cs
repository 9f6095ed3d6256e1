/*
 * Lists and deletes the photo and video cache kept under /DCIM/.THMB on an iOS device through the
 * AMDevice's FileService. StartScanPhotoVideoCache and DelPhotoVideoCache each fetch that file
 * service into the filesys field. SetCancel needs that field to tell the helper to stop writing,
 * so before the first scan or delete it only sets bCancel. A deletion run that removed at least
 * one file, and was not cancelled, ends by deleting and recreating the cache directory itself.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using System.IO;
    using ZALRELIN;
    using ZALRELIN.Common;
    using ZALRELIN.Device;
    using ZALRELIN.Device.IOS.Protocols;

    internal class PhotoVideoCacheClear
    {
        private const string Cachepath = "/DCIM/.THMB";
        private AMDevice iphonedev;
        private AFCFileService filesys;
        private bool bCancel;

        public PhotoVideoCacheClear(AMDevice dev)
        {
            this.iphonedev = dev;
            this.bCancel = false;
        }

        public bool SetCancel()
        {
            this.bCancel = true;
            if (this.filesys != null)
            {
                AFCFileServiceRubbishHelper.SetStopWriteFile(this.filesys, true);
            }
            return true;
        }

        public RubbishFileList StartScanPhotoVideoCache(ISEProgress progress, CleanContentChangedHandler OnRubbishFile, CleaningItemChangedHandler showChange)
        {
            this.bCancel = false;
            filesys = this.iphonedev.FileService;
            AFCFileServiceRubbishHelper.SetStopWriteFile(this.filesys ,false); 
            RubbishFileList rubbishlist = new RubbishFileList();
            try
            {
                progress.OnSEProgress(30);
                // If the walk throws, the list is cleared and the status becomes Error instead of
                // Success.
                rubbishlist = AFCFileServiceRubbishHelper.GetRubbishFiles(filesys, Cachepath, RubbishFileType.iPhotoVideoCache, OnRubbishFile, showChange,string.Empty );
                progress.OnSEProgress(100);
                progress.SESyncResult = SyncResult.Success;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("StartScanPhotoVideoCache failed: " + ex.Message, LogLevel.Errors);
                progress.SESyncResult = SyncResult.Error;
                rubbishlist.Clear();
            }
            // On every path there is a one-second pause, after which a cancel overrides whatever
            // status was set with UserStop.
            System.Threading.Thread.Sleep(1000);
            if (this.bCancel)
            {
                progress.SESyncResult = SyncResult.UserStop;
            }
            return rubbishlist;
        }

        public bool DelPhotoVideoCache(RubbishFileList  dellist, ISEProgress progress, CleanContentChangedHandler contentChanged, CleaningItemChangedHandler showChange)
        {
            bool bOk = false;
            filesys = this.iphonedev.FileService;
            this.bCancel = false;
            AFCFileServiceRubbishHelper.SetStopWriteFile(this.filesys, false); 
            try
            {
                // An empty list returns true at once, without touching the progress value or
                // SESyncResult.
                if (dellist.Count <= 0)
                {
                    return true;
                }
                // step is the number of files per one percent of progress. For example, 250 files
                // give 2, so progress rises one percent every two files. Under 100 files step is
                // 0, so every file adds a percent.
                int step = dellist.Count / 100;
                int progressstep = 0;
                foreach (RubbishFileInfo item in dellist)
                {
                    if (showChange != null)
                    {
                        showChange(string.Empty , item);
                    }
                    if (this.bCancel)
                    {
                        break;
                    }
                    progressstep++;
                    bool isdel = this.filesys.DeleteFile(item.FilePath);
                    if (isdel)
                    {
                        bOk = true;
                    }
                    if (isdel)
                    {
                        if (contentChanged != null)
                        {
                     
                            contentChanged(this, item);
                        }
                    }
                    if (progressstep >= step)
                    {
                        progressstep = 0;
                        // Increments stop at 98; the value jumps to 100 only after the loop.
                        if (progress.SEProgressPercentage < 98)
                        {
                            progress.OnSEProgress(progress.SEProgressPercentage + 1);
                        }
                    }
                }
                progress.OnSEProgress(100); 
                // A cancel returns true with UserStop, whatever was deleted.
                if (this.bCancel)
                {
                    progress.SESyncResult = SyncResult.UserStop;
                    bOk = true;
                }
                else if (bOk)
                {
                    // Failures while removing or recreating the directory are ignored, and the
                    // result is still Success.
                    try
                    {
                        this.filesys.DeleteDirectory(Cachepath);
                        this.filesys.CreateDirectory(Cachepath);
                    }
                    catch
                    { 
                    
                    }
                    progress.SESyncResult = SyncResult.Success;
                }
                else
                {
                    progress.SESyncResult = SyncResult.Error;
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("DelPhotoVideoCache failed: " + ex.Message, LogLevel.Errors);
                progress.SESyncResult = SyncResult.Error;
                bOk = false;
            }
            return bOk;
        }

    }
}
