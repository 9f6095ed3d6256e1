global using PhotoRecord = ZALRELIN.Device.IOS.Photo.PhotoRecord;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A camera-roll photo as the compress manager hands it out.
    /// </summary>
    internal class Photo : IPhoto
    {
        /// <summary>
        /// One camera-roll record of the photo database.
        /// </summary>
        internal class PhotoRecord
        {
            /// <summary>The photo's path on the phone, e.g. /DCIM/100APPLE/IMG_0001.JPG.</summary>
            public string path;
        }

        private string folderTemp;

        public Photo(string folderTemp, PhotoRecord record)
        {
            this.folderTemp = folderTemp;
            CurrentRecord = record;
        }

        public PhotoRecord CurrentRecord { get; private set; }

        public string Name
        {
            get { return IOSUtils.GetiOSFileName(CurrentRecord.path); }
        }

        public string Path
        {
            get { return CurrentRecord.path; }
        }
    }
}
