/*
 * Lists and deletes crash log files on an iOS device through a crash report copy service opened
 * for the AMDevice given at construction. StartScanLogRubbish walks the service from its root and
 * keeps the resulting list in a field. DelLogRubbishes opens a fresh service and deletes the paths
 * in whatever list the caller passes. Both report progress and a final SyncResult through the
 * ISEProgress they receive. A cancel seen during a run takes priority over success or error.
 * SetCancel sets both the bCancel flag and the helper's static StopWrite flag.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using ZALRELIN;
    using ZALRELIN.Common;
    using ZALRELIN.Device;
    using ZALRELIN.Device.IOS.Protocols;

    internal class LogClear
    {
        private AMDevice iphonedev;
        private RubbishFileList Logrubbishlist;
        private bool bCancel;

        public LogClear(AMDevice dev)
        {
            // StopWrite is static, so it is shared with every other user of the helper. It is
            // cleared here, and again at each scan, so that a true value left by an earlier
            // SetCancel does not carry into this object's scan.
            AFCFileServiceRubbishHelper .StopWrite = false;
            this.bCancel = false;
            this.iphonedev = dev;
            this.Logrubbishlist = new RubbishFileList();
        }

        public bool SetCancel()
        {
            this.bCancel = true;
            AFCFileServiceRubbishHelper.StopWrite = true;
            return true;
        }

        public RubbishFileList StartScanLogRubbish(ISEProgress progress, CleanContentChangedHandler OnRubbishFile, CleaningItemChangedHandler showChange)
        {
            bool bSuccess = true;
            this.bCancel = false;
            AFCFileServiceRubbishHelper.StopWrite = false;
            // The old list is cleared first. On success the field is replaced by the helper's
            // list, and on an exception it is cleared again, so the caller gets an empty list
            // after a failure.
            this.Logrubbishlist.Clear();
            // Progress moves 10, 30, 80 around the walk, then to 90 in the finally block and to
            // 100 afterwards, whether or not the walk succeeded.
            progress.OnSEProgress(10);

            try
            {
                using (CrashReportCopyMobileService crashlogs = new CrashReportCopyMobileService(this.iphonedev))
                {
                    if (crashlogs.Start())
                    {
                        progress.OnSEProgress(30);
                        this.Logrubbishlist = AFCFileServiceRubbishHelper.GetRubbishFiles(crashlogs, "/", RubbishFileType.LogFile, OnRubbishFile, showChange, "security");
                        progress.OnSEProgress(80);
                    }
                    else
                    {
                        bSuccess = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("StartScanLogRubbish failed: " + ex.Message, LogLevel.Errors);
                bSuccess = false;
                this.Logrubbishlist.Clear();
            }
            finally
            { 
                progress.OnSEProgress(90);
            }

            progress.OnSEProgress(100);
            // Cancellation is checked first, so a scan that was cancelled still reports UserStop
            // while returning the list it found.
            if (this.bCancel)
            {
                progress.SESyncResult = SyncResult.UserStop;
            }
            else if (bSuccess)
            {
                progress.SESyncResult = SyncResult.Success;
            }
            else
            {
                progress.SESyncResult = SyncResult.Error;
            }
            return this.Logrubbishlist;
        }

        
        /// <summary>
        /// Deletes the listed crash logs. Returns true if any delete succeeded, if the list was
        /// empty, or if the user cancelled.
        /// </summary>
        public bool DelLogRubbishes(RubbishFileList delrubblist, ISEProgress progress, CleanContentChangedHandler contentChanged, CleaningItemChangedHandler showChange)
        {
            // An empty list starts as success. Otherwise the result becomes true only once some
            // DeleteFile call returns true.
            bool bOk = delrubblist.Count == 0;
            this.bCancel = false;
            progress.OnSEProgress(10);

            try
            {
                using (CrashReportCopyMobileService crashlogs = new CrashReportCopyMobileService(this.iphonedev ))
                {
                    if (crashlogs.Start())
                    {
                        progress.OnSEProgress(30);
                        // The remaining 70 percent is split by integer division. Three files give
                        // 23 each, so progress goes 53, 76, 99. With more than 70 files the share
                        // is 0 and progress stays at 30 during the loop. Math.Max avoids dividing
                        // by zero on an empty list.
                        int itemprogress = 70 / Math.Max(1, delrubblist.Count);
                        int SEProgressPercentage = 30;
                        foreach (RubbishFileInfo rInfo in delrubblist)
                        {
                            if (showChange != null)
                            {
                                showChange(string.Empty, rInfo);
                            }
                            // The cancel check comes after showChange, so the file that was just
                            // shown when the cancel is seen is not deleted.
                            if (this.bCancel)
                            {
                                break;
                            }
                            bool isdel = crashlogs.DeleteFile(rInfo.FilePath);
                            if (isdel)
                            {
                                bOk = true;
                            }
                            if (isdel)
                            {
                                if (contentChanged != null)
                                {
                                    contentChanged(this, rInfo);
                                }
                            }
                            // This check keeps the reported value below 100 while the loop runs.
                            if ((SEProgressPercentage + itemprogress) < 100)
                            {
                                SEProgressPercentage += itemprogress;
                            }
                            progress.OnSEProgress(SEProgressPercentage);
                        }
                    }
                    else
                    {
                        bOk = false;
                        Loger.WriteLine("Create DelLogRubbishes service failed, please reboot iPhone", LogLevel.Errors);
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("StartScanLogRubbish failed: " + ex.Message, LogLevel.Errors);
                bOk = false;
            }
           
            // A cancel forces UserStop and a true return, even if no file was deleted or the
            // service failed to start.
            if (this.bCancel)
            {
                progress.SESyncResult = SyncResult.UserStop;
                bOk = true;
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
    }
}
