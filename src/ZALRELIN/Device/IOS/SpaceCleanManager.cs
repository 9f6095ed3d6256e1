/*
 * Background task that scans an iOS device for one kind of junk or deletes what an earlier scan
 * found. OnWork chooses scan or delete from isScan and creates the cleaner matching cleanType:
 * AppManger, DownClear, iTunesSyncClear, LogClear or PhotoVideoCacheClear. It then fills or
 * empties the matching list on IOSRubbishCleanManager, which carries results from a scan to a
 * later delete. Cancel sets isCancel on a thread-pool thread, waits for the cleaner to exist and
 * asks it to stop. SEAsyncTask exposes AsyncTask's progress, error and result through ISEProgress,
 * and each cleaner call receives the task itself.
 */
using System;
using System.Diagnostics;
using System.Data.SQLite;
using System.Threading;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.SpaceClean;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class QuickCleanTask : SEAsyncTask
    {
        /// <summary>
        /// manager must not be null: the scan path calls SetLoadState on it before any null check,
        /// and both paths read its lists. complete and userState go to AsyncTask.
        /// </summary>
        public QuickCleanTask(IOSRubbishCleanManager manager, RubbishFileType cleanType, AMDevice device, 
            CleaningItemChangedHandler cleaningChanged, CleanContentChangedHandler contentChanged, SyncCompletedHandler complete,bool isScan, object userState)
            : base(complete, userState)
        {
            this.manager = manager;
            this.cleanType = cleanType;
            this.device = device;           
            this.contentChanged = contentChanged;           
            this.cleaningChanged = cleaningChanged;
            this.isScan = isScan;
        }
      

        /// <summary>
        /// A scan sets the manager's load state for cleanType to LOADING, then to LOADED on return,
        /// or to ERROR if an exception escapes. A delete leaves the load state alone. A cancelled
        /// task reports SYNC_CANCEL in both modes, which overrides a delete's own result.
        /// FireCompleted runs after either outcome with true only for SYNC_SUCCESS, and the same
        /// value is returned.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            try
            {                
                if (isScan)//scan
                {
                    manager.SetLoadState(cleanType, SyncState.SYNC_STATE_LOADING);
                    StartScan();
                    // isCancel is read after StartScan returns, so a cancel during the scan gives
                    // SYNC_CANCEL even if the cleaner returned a list.
                    SyncResult = isCancel ? SyncResult.SYNC_CANCEL : SyncResult.SYNC_SUCCESS;

                    if (manager != null)
                    {                        
                        manager.SetLoadState(cleanType, SyncState.SYNC_STATE_LOADED);
                    }
                }
                else//delete
                {
                    bool result = false;
                    StartClean(ref result);
                    SyncResult = result ? SyncResult.SYNC_SUCCESS : SyncResult.SYNC_FAIL;
                    if (isCancel)
                    {
                        SyncResult = SyncResult.SYNC_CANCEL;
                    }
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine("QuickCleanScanTask: " + e.Message);
                Trace.WriteLine(e.StackTrace);
                SyncResult = SyncResult.SYNC_FAIL;
                if(isScan && manager != null)
                {                   
                    manager.SetLoadState(cleanType, SyncState.SYNC_STATE_ERROR);
                }
            }
            Trace.Flush();
            FireCompleted(SyncResult == SyncResult.SYNC_SUCCESS);
            return SyncResult == SyncResult.SYNC_SUCCESS;
        }
        /// <summary>
        /// Returns at once: the wait and the cleaner's stop request run on a thread-pool thread
        /// while base.Cancel runs here, so the base cancel can happen before isCancel is set.
        /// </summary>
        public override void Cancel()
        {
            try
            {
                System.Threading.ThreadPool.QueueUserWorkItem(obj =>
                {
                    isCancel = true;
                    switch (cleanType)
                    {
                        case RubbishFileType.APP_JUNK:
                            {
                                Trace.WriteLine("AppRubbish cancel....CurType：" + (isScan?"Scan":"Delete") );
                                // The cleaner field is assigned inside StartScan or StartClean, so
                                // a cancel that arrives just after the task starts may still find
                                // it null. WaitCancel gives it time to appear; if it never does,
                                // there is no cleaner to stop.
                                WaitCancel(ref appEx);
                                appEx?.SetCancle();
                                break;
                            }
                        case RubbishFileType.DOWNLOAD_TEMP:
                            {
                                Trace.WriteLine("DownloadCache cancel....CurType：" + (isScan ? "Scan" : "Delete"));
                                WaitCancel(ref downloadCacheEx);
                                downloadCacheEx?.SetCancel();
                                break;

                            }
                        case RubbishFileType.ITUNES_SYNC_FILE:
                            {
                                Trace.WriteLine("iTunesSync cancel....CurType：" + (isScan ? "Scan" : "Delete"));
                                WaitCancel(ref syncEx);
                                syncEx?.SetCancel();
                                break;
                            }
                        case RubbishFileType.IOS_LOG_FILE:
                            {
                                Trace.WriteLine("LogFile cancel....CurType：" + (isScan ? "Scan" : "Delete"));
                                WaitCancel(ref logFileEx);
                                logFileEx?.SetCancel();
                                break;
                            }
                        case RubbishFileType.PHOTO_VEDIO_CACHE:
                            {
                                Trace.WriteLine("PhotoVideoCache cancel....CurType：" + (isScan ? "Scan" : "Delete"));
                                WaitCancel(ref photoVideoEx);                                
                                photoVideoEx?.SetCancel();                                
                                break;
                            }
                        default:
                            throw new ArgumentException("Unknown ScanRubbishType: " + cleanType);
                    }

                });
                base.Cancel();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Clean DeleteTask Error: " + e.Message);
                Trace.WriteLine(e.StackTrace);
            }
            Trace.Flush();
        }

        /// <summary>
        /// Polls every 500 ms, up to 10 times, so it waits at most about 5 seconds and returns as
        /// soon as the field is non-null.
        /// </summary>
        private void WaitCancel<T>(ref T taskObj) where T : class
        {
            for (int i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(500);
                // taskObj is the field itself, so an assignment made during the wait ends it.
                if (taskObj != null)
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Creates a fresh cleaner for cleanType and deletes the entries in the manager's matching
        /// list, which a preceding scan filled. On success the list is cleared, so a second delete
        /// has nothing to remove; on failure it is kept. An exception leaves result false and
        /// reaches OnWork's catch, which reports SYNC_FAIL.
        /// </summary>
        private void StartClean(ref bool result)
        {
            switch (cleanType)
            {
                case RubbishFileType.APP_JUNK:
                    {
                        // Assigning the field before the long-running call lets a Cancel waiting
                        // in WaitCancel find the cleaner while it works.
                        appEx = new AppManger(device);
                        Trace.WriteLine("Start delete App Rubbish....");
                        if (appEx.DelAppRubbishes(manager.appList, this, contentChanged, cleaningChanged))
                        {
                            result = true;
                            manager.appList.Clear();
                        }
                        else
                        {
                            result = false;
                        }
                        Trace.WriteLine("End Delete App Rubbish....");
                        break;
                    }
                case RubbishFileType.DOWNLOAD_TEMP:
                    {
                        downloadCacheEx = new DownClear(device);
                        Trace.WriteLine("Start Delete DownloadCache....");
                        result = downloadCacheEx.DelDownRubbishes(manager.downloadTempList, this, contentChanged, cleaningChanged);
                        Trace.WriteLine("end Delete DownloadCache....");
                        if (result)
                        {
                            manager.downloadTempList.Clear();
                        }
                        break;
                    }
                case RubbishFileType.ITUNES_SYNC_FILE:
                    {
                        syncEx = new iTunesSyncClear(device);
                        Trace.WriteLine("Start Delete iTunesSync rubbish....");
                        if (syncEx.DeliTunesSyncRubblistes(manager.iTunesSyncList, this, contentChanged, cleaningChanged))
                        {
                            result = true;
                            manager.iTunesSyncList.Clear();
                        }
                        else
                        {
                            result = false;
                        }
                        Trace.WriteLine("End Delete iTunesSync rubbish....");
                        break;
                    }
                case RubbishFileType.IOS_LOG_FILE:
                    {
                        logFileEx = new LogClear(device);
                        Trace.WriteLine("Start Delete LogFile rubbish....");
                        if (logFileEx.DelLogRubbishes(manager.logFileList, this, contentChanged, cleaningChanged))
                        {
                            result = true;
                            manager.logFileList.Clear();
                        }
                        else
                        {
                            result = false;
                        }
                        Trace.WriteLine("End Delete LogFile rubbish....");
                        break;
                    }
                case RubbishFileType.PHOTO_VEDIO_CACHE:
                    {
                        photoVideoEx = new PhotoVideoCacheClear(device);
                        Trace.WriteLine("Start Delete PhotoVideoCache rubbish....");
                        if (photoVideoEx.DelPhotoVideoCache(manager.photoVideoList, this, contentChanged, cleaningChanged))
                        {
                            result = true;
                            manager.photoVideoList.Clear();
                        }
                        else
                        {
                            result = false;
                        }
                        Trace.WriteLine("End Delete PhotoVideoCache rubbish....");
                        break;
                    }
                default:
                    throw new ArgumentException("Unknown ScanRubbishType: " + cleanType);
            }
            Trace.Flush();
        }

        /// <summary>
        /// Clears the manager's list for cleanType, then replaces it with the list the new cleaner
        /// returns. Clear acts on the old list object, so any other holder of that object sees it
        /// emptied. If the scan throws, the replacement never happens and the list stays empty.
        /// </summary>
        private void StartScan()
        {
            switch (cleanType)
            {
                case RubbishFileType.APP_JUNK:
                    {
                        manager.appList.Clear();
                        appEx = new AppManger(device);
                        Trace.WriteLine("Start Get App Rubbish....");
                        manager.appList = appEx.StartScanAppRubbish(this, contentChanged, cleaningChanged);
                        Trace.WriteLine("End Get App Rubbish....");
                        break;
                    }
                case RubbishFileType.DOWNLOAD_TEMP:
                    {
                        manager.downloadTempList.Clear();
                        downloadCacheEx = new DownClear(device);
                        Trace.WriteLine("Start Get DownloadCache....");
                        manager.downloadTempList = downloadCacheEx.StatrScanDownRubbish(this, contentChanged, cleaningChanged);
                        Trace.WriteLine("end Get DownloadCache....");

                        break;
                    }
                case RubbishFileType.ITUNES_SYNC_FILE:
                    {
                        manager.iTunesSyncList.Clear();
                        syncEx = new iTunesSyncClear(device);
                        Trace.WriteLine("Start Get iTunesSync rubbish....");
                        manager.iTunesSyncList = syncEx.StartScaniTunesSync(this, contentChanged, cleaningChanged);
                        Trace.WriteLine("End Get iTunesSync rubbish....");
                        break;
                    }
                case RubbishFileType.IOS_LOG_FILE:
                    {
                        manager.logFileList.Clear();
                        logFileEx = new LogClear(device);
                        Trace.WriteLine("Start Get LogFile rubbish....");
                        manager.logFileList = logFileEx.StartScanLogRubbish(this, contentChanged, cleaningChanged);
                        Trace.WriteLine("End Get LogFile rubbish....");
                        break;
                    }
                case RubbishFileType.PHOTO_VEDIO_CACHE:
                    {

                        manager.photoVideoList.Clear();
                        photoVideoEx = new PhotoVideoCacheClear(device);
                        Trace.WriteLine("Start Get PhotoVideoCache rubbish....");
                        manager.photoVideoList = photoVideoEx.StartScanPhotoVideoCache(this, contentChanged, cleaningChanged);
                        Trace.WriteLine("End Get PhotoVideoCache rubbish....");
                        break;
                    }
                default:
                    // A cleanType outside the five handled values throws here; OnWork catches it,
                    // reports SYNC_FAIL and sets the load state to ERROR.
                    throw new ArgumentException("Unknown ScanRubbishType: " + cleanType);
            }
            Trace.Flush();
        }

        /// <summary>
        /// Holds the per-type lists that a scan writes and a later delete task reads and clears.
        /// </summary>
        private IOSRubbishCleanManager manager;

        RubbishFileType cleanType;
        AMDevice device;
        CleanContentChangedHandler contentChanged;
        /// <summary>
        /// One field per cleaner type; only the one matching cleanType is set, in StartScan or
        /// StartClean, and Cancel reads it.
        /// </summary>
        private AppManger appEx;
        private DownClear downloadCacheEx;
        private iTunesSyncClear syncEx;
        private LogClear logFileEx;
        private PhotoVideoCacheClear photoVideoEx;

        /// <summary>
        /// Written by the cancel callback on a thread-pool thread and read by OnWork after the scan
        /// or delete returns.
        /// </summary>
        private bool isCancel;
        private bool isScan;
        private CleaningItemChangedHandler cleaningChanged;
    }

    /// <summary>
    /// Bridges AsyncTask and ISEProgress. Progress given to OnSEProgress is stored and forwarded to
    /// AsyncTask.OnProgress, and the SE-prefixed properties read and write the base task's error
    /// code, error text and result.
    /// </summary>
    internal class SEAsyncTask : AsyncTask, ISEProgress
    {
        public SEAsyncTask(SyncCompletedHandler complete, object userState)
            : base(complete, userState)
        { }

        /// <summary>
        /// Storing percent before forwarding makes SEProgressPercentage return the last value
        /// reported here; the value is passed on unchecked.
        /// </summary>
        public void OnSEProgress(int percent)
        {
            curprogress = percent;
            base.OnProgress(percent);
        }

        public int SEErrorCode
        {
            get { return base.ErrorCode; }
            set { base.ErrorCode = value; }
        }

        public string SEErrorText
        {
            get { return base.ErrorText; }
            set { base.ErrorText = value; }
        }

        public SyncResult SESyncResult
        {
            get { return base.SyncResult; }
            set { base.SyncResult = value; }
        }


        /// <summary>
        /// Last value passed to OnSEProgress, 0 before any call.
        /// </summary>
        public int SEProgressPercentage
        {
            get { return curprogress; }
            private set { this.curprogress = value; }
        }
        private int curprogress = 0;
    }
}
