/*
 * Exposes per-device iOS managers and runs the background tasks that drive image compression
 * through a manager's shared compressEx object. IOSManagers builds each manager on first use from
 * a single IOSDevice. The tasks follow a scan-then-compress flow: BeforeScanTask polls
 * PrepareScanImage, ScanImageCompressTask collects records and rebuilds the manager's
 * compressingList, CompressImageTask compresses a chosen photo list after setting a backup path,
 * and CompressSinglePhotoTask produces one test result. Every task reads compressEx and folderTemp
 * from the same manager, so a Cancel on one task signals cancellation on that shared object.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Threading;
    using ZALRELIN;
    using ZALRELIN.Device;

    /// <summary>
    /// Each property creates its manager on the first read, passes it the stored device, and
    /// returns that same instance on every later read.
    /// </summary>
    public class IOSManagers : IiOSManagers
    {
        private IOSAppUninstallManager uninstallManager;
        private IOSImageCompressManger compressManger;
        private ITunesFileManager iTunesFileManager;
        private IOSDevice device;
        private IOSRubbishCleanManager cleanManager;

        /// <summary>
        /// The cast happens here, so passing a device that is not an IOSDevice throws
        /// InvalidCastException at construction rather than when a manager is first requested.
        /// </summary>
        public IOSManagers(IMobileDevice device)
        {
            this.device = (IOSDevice) device;
        }

        public ZALRELIN.Device.IiTunes ITunesManager
        {
            get
            {
                if (this.iTunesFileManager == null)
                {
                    this.iTunesFileManager = new ITunesFileManager(this.device);
                }
                return this.iTunesFileManager;
            }
        }

        public IRubbishCleanManager CleanManager
        {
            get
            {
                if (this.cleanManager == null)
                {
                    this.cleanManager = new IOSRubbishCleanManager(this.device);
                }
                return this.cleanManager;
            }
        }

        public IImageCompressManager CompressManager
        {
            get
            {
                if (this.compressManger == null)
                {
                    this.compressManger = new IOSImageCompressManger(this.device);
                }
                return this.compressManger;
            }
        }

        public IAppUninstallManager AppUninstallManager
        {
            get
            {
                if (this.uninstallManager == null)
                {
                    this.uninstallManager = new IOSAppUninstallManager(this.device);
                }
                return this.uninstallManager;
            }
        }
    }

    /// <summary>
    /// Passes a null completion handler to the base, so it reports its outcome only through the
    /// beforeComplete callback.
    /// </summary>
    internal class BeforeScanTask : SEAsyncTask
    {
        private IOSImageCompressManger manager;
        private BeforeCompressScanHandler beforeComplete;

        public BeforeScanTask(IOSImageCompressManger manager, BeforeCompressScanHandler complete, object userState) : base(null, userState)
        {
            this.manager = manager;
            this.beforeComplete = complete;
        }

        /// <summary>
        /// Signals cancellation on the manager's shared compressEx before the base cancel, so it
        /// acts on whatever operation that object is running, not only on this task.
        /// </summary>
        public override void Cancel()
        {
            this.manager.compressEx.SetCancel();
            base.Cancel();
        }

        protected override bool OnWork(object workUserState)
        {
            int ret = 0;
            try
            {
                Trace.WriteLine("Start Read ScanCompress...");
                int tries = 0;
                // A zero result is treated as not ready and retried after 400 ms. The counter is
                // checked after the sleep, so up to six calls are made: after the sixth zero,
                // tries reaches 6 and the loop exits with ret still 0.
                while(ret == 0)
                {
                    Trace.WriteLine("Get PhotoCount Times: " + tries.ToString());
                    ret = this.manager.compressEx.PrepareScanImage();
                    if(ret == 0)
                    {
                        Thread.Sleep(400);
                        tries++;
                        if(tries > 5)
                        {
                            break;
                        }
                    }
                }
                // Reached even when every attempt returned 0, so Completed here can carry a result
                // of 0.
                base.SyncResult = SyncResult.Completed;
                Trace.WriteLine("End Read ScanCompress...");
            }
            catch (Exception ex)
            {
                base.SyncResult = SyncResult.Failed;
                base.ErrorText = ex.Message;
            }
            // Runs on both success and failure; after an exception, ret holds the last value
            // returned before the throw, or 0 if none.
            if (this.beforeComplete != null)
            {
                this.beforeComplete(this, new BeforeCompressScanArgs(base.SyncResult, ret));
            }
            return (base.SyncResult == SyncResult.Completed);
        }
    }

    /// <summary>
    /// Compresses a given list of photos into the backup directory and reports each finished photo
    /// through singleComplete.
    /// </summary>
    internal class CompressImageTask : SEAsyncTask
    {
        private IOSImageCompressManger manager;
        private SingleCompletedHandler singleComplete;
        private IList<IPhoto> photos;
        private string photoSavePath;

        public CompressImageTask(IOSImageCompressManger manager, IList<IPhoto> CompressPhotos, string photoBackupDir, SingleCompletedHandler singleComplete, SyncCompletedHandler complete, object userState) : base(complete, userState)
        {
            this.manager = manager;
            this.singleComplete = singleComplete;
            this.photoSavePath = photoBackupDir;
            this.photos = CompressPhotos;
        }

        public override void Cancel()
        {
            this.manager.compressEx.SetCancel();
            base.Cancel();
        }

        protected override bool OnWork(object workUserState)
        {
            try
            {
                Trace.WriteLine("Start Compress  Images...");
                // The backup path must be set before StartCompressImage, which saves the originals
                // there; without it nothing is compressed.
                if (!this.manager.compressEx.SetSavePath(this.photoSavePath))
                {
                    throw new System.IO.IOException("SetSavePath " + this.photoSavePath);
                }
                // The foreach casts each IPhoto to Photo, so a list holding any other IPhoto
                // implementation throws InvalidCastException, which the catch below turns into
                // Failed.
                List<Photo.PhotoRecord> photos = new List<Photo.PhotoRecord>();
                foreach(Photo p in this.photos)
                {
                    photos.Add(p.CurrentRecord);
                }
                this.manager.compressEx.StartCompressImage(photos, new CameraImagerChangedHandler(this.OnSingleCompleted), this);
                Trace.WriteLine("End Compress Images...");
            }
            catch (Exception exception)
            {
                Trace.WriteLine("ImageCompress Error: " + exception.Message);
                base.SyncResult = SyncResult.Failed;
            }
            // Progress is pushed to 100 even on failure. This method only ever sets Failed, so the
            // success flag otherwise reflects whatever SyncResult already held.
            base.OnProgress(100);
            base.FireCompleted(base.SyncResult == SyncResult.Completed);
            return (base.SyncResult == SyncResult.Completed);
        }

        /// <summary>
        /// Wraps the raw record in a Photo rooted at the manager's folderTemp. Errors are logged
        /// and swallowed so they do not propagate back into the compressEx call that invoked this
        /// handler.
        /// </summary>
        private void OnSingleCompleted(long size, Photo.PhotoRecord photo)
        {
            try
            {
                Photo p = new Photo(this.manager.folderTemp, photo);
                if (this.singleComplete != null)
                {
                    this.singleComplete(size, p);
                }
            }
            catch (Exception error)
            {
                System.Diagnostics.Trace.WriteLine("OnScanSingleCompleted Error: " + error.Message);
            }
        }
    }

    /// <summary>
    /// Runs one test compression for a single photo. There is no Cancel override, and OnWork
    /// returns true whatever happens, so outcomes reach the caller only through the finished
    /// callback.
    /// </summary>
    internal class CompressSinglePhotoTask : SEAsyncTask
    {
        private IOSImageCompressManger manager;
        private IPhoto photo;
        private CompressPhotoCompleted finished;

        public CompressSinglePhotoTask(IOSImageCompressManger manager, IPhoto photo, CompressPhotoCompleted complete) : base(null, null)
        {
            this.manager = manager;
            this.photo = photo;
            this.finished = complete;
        }

        protected override bool OnWork(object workUserState)
        {
            try
            {
                long compressedSize = 0L;
                Image img = null;
                // A null photo skips compression, and finished is then called with size 0 and a
                // null image. A non-null photo that is not a Photo makes the as-cast yield null,
                // the CurrentRecord access throws, and finished is not called.
                if (this.photo != null)
                {
                    Photo.PhotoRecord record = (this.photo as Photo).CurrentRecord;
                    img = this.manager.compressEx.StartCompressOneTest(record, out compressedSize);
                }
                if (this.finished != null)
                {
                    this.finished(compressedSize, img);
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine("CompressSinglePhotoTask Error: " + exception.Message);
            }
            return true;
        }
    }

    /// <summary>
    /// Scans the device for compressible images, reporting each image seen and each one completed,
    /// then replaces the manager's compressingList with the results.
    /// </summary>
    internal class ScanImageCompressTask : SEAsyncTask
    {
        private ScaningImageHandler singleChanged;
        private SingleCompletedHandler singleComplete;
        private IOSImageCompressManger manager;

        public ScanImageCompressTask(IOSImageCompressManger manager, ScaningImageHandler singleChanged, SingleCompletedHandler singleComplete, SyncCompletedHandler complete, object userState) : base(complete, userState)
        {
            this.manager = manager;
            this.singleChanged = singleChanged;
            this.singleComplete = singleComplete;
        }

        public override void Cancel()
        {
            this.manager.compressEx.SetCancel();
            base.Cancel();
        }

        protected override bool OnWork(object workUserState)
        {
            try
            {
                Trace.WriteLine("Start Scan  CompressImages...");
                // compressingList is cleared only after StartScanImage returns, so a scan that
                // throws leaves the previous list untouched. An exception during the rebuild loop,
                // though, can leave it partly filled.
                List<Photo.PhotoRecord> prs = this.manager.compressEx.StartScanImage(new ScanAllCameraImagerChangedHandler(this.OnSingleChanged), new CameraImagerChangedHandler(this.OnSingleCompleted), this);
                Trace.WriteLine("End Scan  CompressImages...");
                this.manager.compressingList.Clear();
                foreach(Photo.PhotoRecord record in prs)
                {
                    Photo p = new Photo(this.manager.folderTemp, record);
                    this.manager.compressingList.Add(p);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Scan ImageCompress Error: " + exception.Message);
                base.SyncResult = SyncResult.Failed;
            }
            base.FireCompleted(base.SyncResult == SyncResult.Completed);
            return (base.SyncResult == SyncResult.Completed);
        }

        /// <summary>
        /// Converts each scanned record to a Photo before calling singleChanged, and logs any error
        /// rather than letting it escape into the scan.
        /// </summary>
        private void OnSingleChanged(Photo.PhotoRecord photo)
        {
            try
            {
                Photo p = new Photo(this.manager.folderTemp, photo);
                if (this.singleChanged != null)
                {
                    this.singleChanged(p);
                }
            }
            catch (Exception error)
            {
                Trace.WriteLine("OnScaningSingleChanged Error: " + error.Message);
            }
        }

        /// <summary>
        /// Same wrapping as OnSingleChanged, but it also passes the size value along with the Photo
        /// to singleComplete.
        /// </summary>
        private void OnSingleCompleted(long size, Photo.PhotoRecord photo)
        {
            try
            {
                Photo p = new Photo(this.manager.folderTemp, photo);
                if (this.singleComplete != null)
                {
                    this.singleComplete(size, p);
                }
            }
            catch (Exception error)
            {
                Trace.WriteLine("OnScanSingleCompleted Error: " + error.Message);
            }
        }
    }
}
