using System.Collections.Generic;
using System.Drawing;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A camera-roll photo on the phone.
    /// </summary>
    public interface IPhoto
    {
        string Name { get; }
        /// <summary>The photo's path on the phone.</summary>
        string Path { get; }
    }

    public class BeforeCompressScanArgs
    {
        public BeforeCompressScanArgs(SyncResult result, int count)
        {
            Result = result;
            Count = count;
        }

        public SyncResult Result { get; private set; }

        /// <summary>How many camera-roll photos the phone has.</summary>
        public int Count { get; private set; }
    }

    public delegate void BeforeCompressScanHandler(object sender, BeforeCompressScanArgs e);

    /// <summary>A photo is being looked at.</summary>
    public delegate void ScaningImageHandler(IPhoto photo);

    /// <summary>A photo is worth compressing (size: its size), or was compressed (size: the bytes saved).</summary>
    public delegate void SingleCompletedHandler(long size, IPhoto photo);

    /// <summary>A preview: the compressed photo's size and the compressed image.</summary>
    public delegate void CompressPhotoCompleted(long size, Image image);

    /// <summary>
    /// Compresses the camera-roll photos of the phone.
    /// </summary>
    public interface IImageCompressManager
    {
        /// <summary>Counts the camera-roll photos.</summary>
        IAsyncTask BeforeScan(BeforeCompressScanHandler complete, object userState);
        /// <summary>Finds the photos worth compressing and keeps them in CompressingList.</summary>
        IAsyncTask ScanImage(ScaningImageHandler singleChanged, SingleCompletedHandler singleComplete, SyncCompletedHandler complete, object userState);
        /// <summary>Saves each original into photoBackupDir, then writes it back compressed.</summary>
        IAsyncTask CompressImage(IList<IPhoto> photos, string photoBackupDir, SingleCompletedHandler singleComplete, SyncCompletedHandler complete, object userState);
        /// <summary>Compresses one photo for a preview, leaving the phone as it is.</summary>
        void CompressSinglePhoto(IPhoto photo, CompressPhotoCompleted complete);
        IList<IPhoto> CompressingList { get; }
    }
}
