using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.IOS.Photos
{
    /// <summary>
    /// Reads the camera-roll records from a copy of the phone's Photos.sqlite.
    /// </summary>
    class PhotoDB5 : IDisposable
    {
        private string path;
        private Version productVersion;

        public PhotoDB5(string path, Version productVersion)
        {
            this.path = path;
            this.productVersion = productVersion;
        }

        /// <summary>
        /// The assets filed under DCIM; nothing when path is not a database file.
        /// </summary>
        public IList<PhotoRecord> GetCameraPhotos()
        {
            List<PhotoRecord> photos = new List<PhotoRecord>();
            if (!File.Exists(path))
            {
                return photos;
            }
            using (SqliteHelper helper = new SqliteHelper(path, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified))
            using (DataTable table = helper.ExecuteDataTable(iTunesSyncClear.SQL_GET_PHOTO_IOS5_6_7))
            {
                foreach (DataRow row in table.Rows)
                {
                    string asset = row[0] as string;
                    if (asset != null && asset.TrimStart('/').StartsWith("DCIM/", StringComparison.OrdinalIgnoreCase))
                    {
                        PhotoRecord record = new PhotoRecord();
                        record.path = "/" + asset.TrimStart('/');
                        photos.Add(record);
                    }
                }
            }
            return photos;
        }

        /// <summary>
        /// Nothing stays open between calls.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
