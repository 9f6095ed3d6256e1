/*
 * Tests for the phone's photo compression manager, run against a camera roll built in a temporary
 * phone. The Scan helper calls Count (BeforeScan) before ScanImage, and CompressImage and
 * CompressSinglePhoto are then given entries from the resulting CompressingList. Each asynchronous
 * call is turned into a blocking one, either with a ManualResetEventSlim or with Phone.Run, and
 * its SyncResult is checked. Together the tests show which photos get picked, that originals are
 * backed up, that EXIF and dimensions are kept, and that a preview leaves the phone's file
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Tests
{
    public class PhotoCompressTests
    {
        /// <summary>
        /// Two big camera JPEGs, a small one, a re-encoded (JFIF) big one and a PNG in the camera roll.
        /// </summary>
        private static Phone CameraRoll()
        {
            Phone phone = new Phone();
            phone.CameraJpeg("Media/DCIM/100APPLE/IMG_0001.JPG", 2000, 1200);
            phone.CameraJpeg("Media/DCIM/100APPLE/IMG_0002.JPG", 2000, 1200);
            phone.CameraJpeg("Media/DCIM/100APPLE/IMG_0003.JPG", 60, 40);
            // IMG_0004 is a copy of IMG_0001 with a JFIF APP0 header (FF E0, length 16, "JFIF\0")
            // spliced in right after the two-byte start-of-image marker.
            byte[] jfif = File.ReadAllBytes(phone.PathOf("Media/DCIM/100APPLE/IMG_0001.JPG"));
            byte[] marker = { 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0 };
            File.WriteAllBytes(phone.PathOf("Media/DCIM/100APPLE/IMG_0004.JPG"), jfif.Take(2).Concat(marker).Concat(jfif.Skip(2)).ToArray());
            phone.Write("Media/DCIM/100APPLE/IMG_0005.PNG", "png");
            // Six rows are listed, but the PhotoStreamsData row has no file written for it, and
            // CountGivesTheCameraRollPhotos expects 5.
            phone.Database("Media/PhotoData/Photos.sqlite", "create table ZGENERICASSET(ZDIRECTORY, ZFILENAME)",
                "insert into ZGENERICASSET values('DCIM/100APPLE','IMG_0001.JPG'), ('DCIM/100APPLE','IMG_0002.JPG'), ('DCIM/100APPLE','IMG_0003.JPG'), ('DCIM/100APPLE','IMG_0004.JPG'), ('DCIM/100APPLE','IMG_0005.PNG'), ('PhotoStreamsData/1','IMG_9.JPG')");
            return phone;
        }

        /// <summary>
        /// Blocks for up to 60 seconds on the BeforeScan callback, requires a Completed result and
        /// returns the reported count.
        /// </summary>
        private static int Count(Phone phone)
        {
            BeforeCompressScanArgs args = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            phone.Managers.CompressManager.BeforeScan((sender, e) => { args = e; done.Set(); }, null);
            Assert.True(done.Wait(60000));
            Assert.Equal(SyncResult.Completed, args.Result);
            return args.Count;
        }

        private static List<string> Scan(Phone phone)
        {
            Count(phone);
            List<string> found = new List<string>();
            // Phone.Run passes its own completion callback as done. Each photo the scan reports is
            // appended in the order it is reported.
            Assert.Equal(SyncResult.Completed, Phone.Run(done => phone.Managers.CompressManager.ScanImage(null, (size, p) => found.Add(p.Path), done, null)).Result);
            // The manager's CompressingList must hold exactly the reported photos, in the same
            // order.
            Assert.Equal(found, phone.Managers.CompressManager.CompressingList.Select(p => p.Path));
            return found;
        }

        [Fact]
        public void CountGivesTheCameraRollPhotos()
        {
            using (Phone phone = CameraRoll())
            {
                Assert.Equal(5, Count(phone));
            }
        }

        [Fact]
        public void ScanOfAPhoneWithoutPhotosSucceedsEmpty()
        {
            using (Phone phone = new Phone())
            {
                Assert.Empty(Scan(phone));
            }
        }

        [Fact]
        public void ScanFindsOnlyBigCameraJpegs()
        {
            using (Phone phone = CameraRoll())
            {
                // The 60x40 photo, the JFIF-marked copy and the PNG are all left out. Paths are
                // relative to Media and start with a slash.
                Assert.Equal(new[] { "/DCIM/100APPLE/IMG_0001.JPG", "/DCIM/100APPLE/IMG_0002.JPG" }, Scan(phone));
            }
        }

        [Fact]
        public void CompressBacksUpOriginalsAndWritesSmallerPhotosKeepingExif()
        {
            using (Phone phone = CameraRoll())
            {
                // A photo of the same name in another folder keeps its own original.
                string[] photos = { "DCIM/100APPLE/IMG_0001.JPG", "DCIM/100APPLE/IMG_0002.JPG", "DCIM/101APPLE/IMG_0001.JPG" };
                phone.CameraJpeg("Media/" + photos[2], 1800, 1200);
                phone.Database("Media/PhotoData/Photos.sqlite", "insert into ZGENERICASSET values('DCIM/101APPLE','IMG_0001.JPG')");
                Dictionary<string, byte[]> originals = photos.ToDictionary(p => p, p => File.ReadAllBytes(phone.PathOf("Media/" + p)));
                Scan(phone);
                string backup = Path.Combine(phone.Folder, "backup");
                long saved = 0;
                // Each progress callback adds its size to saved, so saved ends up as the sum of
                // all reported sizes.
                SyncCompletedEventArgs e = Phone.Run(done => phone.Managers.CompressManager.CompressImage(phone.Managers.CompressManager.CompressingList.ToList(), backup, (size, p) => saved += size, done, null));
                Assert.Equal(SyncResult.Completed, e.Result);

                string[] backups = Directory.GetFiles(backup, "*", SearchOption.AllDirectories);
                // There is one backup per photo, so the two files named IMG_0001.JPG in different
                // folders do not overwrite each other.
                Assert.Equal(3, backups.Length);
                foreach (string photo in photos)
                {
                    // Matching on the folder-qualified suffix shows that each backup keeps its
                    // DCIM subfolder path.
                    Assert.Equal(originals[photo], File.ReadAllBytes(backups.Single(b => b.EndsWith(photo))));
                }
                byte[] compressed = File.ReadAllBytes(phone.PathOf("Media/DCIM/100APPLE/IMG_0001.JPG"));
                Assert.True(compressed.Length < originals[photos[0]].Length);
                // The reported total equals the sum of each photo's original size minus its new
                // size. For example, two photos that each shrink by 100 bytes give 200.
                Assert.Equal(photos.Sum(p => originals[p].Length - new FileInfo(phone.PathOf("Media/" + p)).Length), saved);
                // The marker "Exif" must still appear within the first 64 bytes of the compressed
                // file.
                Assert.Contains("Exif", System.Text.Encoding.ASCII.GetString(compressed, 0, 64));
                using (Image image = Image.FromFile(phone.PathOf("Media/DCIM/100APPLE/IMG_0001.JPG")))
                {
                    // Compression keeps the pixel width at 2000.
                    Assert.Equal(2000, image.Width);
                }

                // Once compressed, the photos no longer qualify for a scan.
                Assert.Empty(Scan(phone));
                // An empty list with a usable backup folder still completes.
                Assert.Equal(SyncResult.Completed, Phone.Run(done => phone.Managers.CompressManager.CompressImage(new List<IPhoto>(), backup, null, done, null)).Result);
                // A backup folder that can't be made fails the run.
                string notAFolder = phone.Write("not-a-folder", "file");
                Assert.Equal(SyncResult.Failed, Phone.Run(done => phone.Managers.CompressManager.CompressImage(new List<IPhoto>(), notAFolder, null, done, null)).Result);
            }
        }

        [Fact]
        public void PreviewCompressesOnePhotoAndLeavesThePhoneAlone()
        {
            using (Phone phone = CameraRoll())
            {
                byte[] original = File.ReadAllBytes(phone.PathOf("Media/DCIM/100APPLE/IMG_0002.JPG"));
                Scan(phone);
                long size = 0;
                Image preview = null;
                ManualResetEventSlim done = new ManualResetEventSlim();
                // Index 1 is IMG_0002, given the scan order checked in
                // ScanFindsOnlyBigCameraJpegs.
                phone.Managers.CompressManager.CompressSinglePhoto(phone.Managers.CompressManager.CompressingList[1], (s, image) => { size = s; preview = image; done.Set(); });
                Assert.True(done.Wait(60000));
                Assert.NotNull(preview);
                // The preview keeps the original height of 1200.
                Assert.Equal(1200, preview.Height);
                Assert.True(size > 0 && size < original.Length);
                // The photo on the phone is byte-for-byte unchanged.
                Assert.Equal(original, File.ReadAllBytes(phone.PathOf("Media/DCIM/100APPLE/IMG_0002.JPG")));
            }
        }
    }
}
