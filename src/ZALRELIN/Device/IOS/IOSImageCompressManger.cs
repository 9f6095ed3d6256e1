/*
 * Holds one ImageCompress built on the phone's AMDevice together with the list of photos to
 * compress. It hands itself to each task it starts, so the tasks work through its internal fields.
 * BeforeScan, ScanImage, CompressImage and CompressSinglePhoto each create a task and start it
 * with Start(false); only the first three return it. After Dispose, CompressingList returns null.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Owns the photo compressor and the list of photos worth compressing, and starts the tasks
    /// that run against them.
    /// </summary>
    internal class IOSImageCompressManger : IImageCompressManager, IDisposable
    {
        private IOSDevice device;
        /// <summary>
        /// Created once per manager and shared by every task started from it.
        /// </summary>
        internal ImageCompress compressEx;
        internal List<IPhoto> compressingList;
        internal string folderTemp;

        public IOSImageCompressManger(IOSDevice device)
        {
            this.device = device;
            compressEx = new ImageCompress(device.BaseDevice);
            compressingList = new List<IPhoto>();
            // Copied from the compressor at construction and not refreshed afterward.
            folderTemp = compressEx.PhotoLibraryPath;
        }

        public IAsyncTask BeforeScan(BeforeCompressScanHandler complete, object userState)
        {
            BeforeScanTask task = new BeforeScanTask(this, complete, userState);
            task.Start(false);
            return task;
        }

        public IAsyncTask ScanImage(ScaningImageHandler singleChanged, SingleCompletedHandler singleComplete, SyncCompletedHandler complete, object userState)
        {
            ScanImageCompressTask task = new ScanImageCompressTask(this, singleChanged, singleComplete, complete, userState);
            task.Start(false);
            return task;
        }

        public IAsyncTask CompressImage(IList<IPhoto> photos, string photoBackupDir, SingleCompletedHandler singleComplete, SyncCompletedHandler complete, object userState)
        {
            CompressImageTask task = new CompressImageTask(this, photos, photoBackupDir, singleComplete, complete, userState);
            task.Start(false);
            return task;
        }

        /// <summary>
        /// The task is not returned, so the caller learns of its end only through complete.
        /// </summary>
        public void CompressSinglePhoto(IPhoto photo, CompressPhotoCompleted complete)
        {
            CompressSinglePhotoTask task = new CompressSinglePhotoTask(this, photo, complete);
            task.Start(false);
        }

        /// <summary>
        /// Only the photo list is released. Calling Dispose again does nothing because the list is
        /// then null.
        /// </summary>
        public void Dispose()
        {
            if (compressingList != null)
            {
                compressingList.Clear();
                compressingList = null;
            }
        }

        public IList<IPhoto> CompressingList
        {
            get
            {
                return compressingList;
            }
        }
    }
}
