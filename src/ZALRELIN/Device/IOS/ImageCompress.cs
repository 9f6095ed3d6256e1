/*
 * Recompresses camera-roll JPEG photos on an iOS device at a lower quality, splicing back a block
 * of bytes copied from the start of each original. The expected call order is: construct,
 * optionally SetSavePath, then PrepareScanImage, which copies Photos.sqlite with its -wal and -shm
 * files to a dated per-device PC folder, reads the camera photo list and deletes that folder. Next
 * comes StartScanImage, which keeps JPEG files of at least 1 MiB that lack a signature in their
 * first 16 bytes and totals their size. Last is StartCompressImage, which backs each file up under
 * the save folder, recompresses it and writes it back to the device path. SetCancel flips a flag
 * that the loops poll, and the two size properties report the scan total and the estimated or
 * measured saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Photos;

using System.Drawing;
using System.Data.SQLite;
using System.Collections;

using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 图片压缩类
    /// 只压缩相机胶卷区域的
    /// </summary>
    class ImageCompress
    {
        public ImageCompress(AMDevice dev)
        {
            device = dev;
            // Must run before PhotoLibraryPath is read two lines below, because that getter
            // computes its folder only while backupPhotoDir is empty and then caches it here.
            backupPhotoDir = string.Empty;

            string TempDir = Path.Combine(PhotoLibraryPath, "MG_Compress\\PhotoData");
            DateTime dt = DateTime.Now;
            // Year, month and day without zero padding, so each calendar day gets its own folder
            // under the per-device temp root.
            string dateFolder = string.Format("{0}-{1}-{2}", dt.Year, dt.Month, dt.Day);
            DBDirPath = Path.Combine(TempDir, dateFolder);
            // The full temp path is
            // <PhotoLibraryPath>\MG_Compress\PhotoData\<year-month-day>\<UDID>.
            DBDirPath = Path.Combine(DBDirPath,dev.UDID);
            if(!Directory.Exists(DBDirPath))
            {
                Directory.CreateDirectory(DBDirPath);
            }
            // The exported database lands here; PrepareScanImage later deletes the whole DBDirPath
            // tree, including this file.
            DBPath = Path.Combine(DBDirPath, "Photos.sqlite");

            SaveCompressDir = string.Empty;

            FileSystem = dev.FileService;
            bCancel = false;

            // Opened on the folder at first; PrepareScanImage disposes it and reopens it on the
            // exported file path.
            PhotoManger = new PhotoDB5(DBDirPath, dev.Info.ProductVersion);

            BeforeTotalSize = 0;
            CompressTotalSize = 0;
            CompressPhotoslist = new List<PhotoRecord>();

            AllPhotoslist = new List<PhotoRecord>();
        }

        /// <summary>
        /// Fraction of the scanned total reported as the estimated saving. StartScanImage sets
        /// CompressTotalSize to BeforeTotalSize × 0.79, so 10,000,000 bytes of candidates are
        /// reported as 7,900,000.
        /// </summary>
        private const double Rate = 0.79;
        /// <summary>
        /// Value passed to the GDI+ encoder quality parameter, on its 0–100 scale.
        /// </summary>
        private const long Quality = 55L;

        AMDevice device;
        string DBDirPath;
        string DBPath;//数据库文件路径
        AFCFileService FileSystem;
        bool bCancel;

        PhotoDB5 PhotoManger;

        /// <summary>
        /// Sum of the original device sizes of the photos the last StartScanImage selected; it is
        /// reset at the start of each scan.
        /// </summary>
        long BeforeTotalSize;
        /// <summary>
        /// Holds the estimate after a scan. After StartCompressImage it holds the measured bytes
        /// saved over the photos that were actually written back.
        /// </summary>
        long CompressTotalSize;

        //压缩图片保存的路径
        string SaveCompressDir;

        //图片备份目录
        string backupPhotoDir;

        /// <summary>
        /// Candidates chosen by the last StartScanImage; the same list object is cleared and
        /// refilled on each scan and returned to the caller.
        /// </summary>
        List<PhotoRecord> CompressPhotoslist;
        /// <summary>
        /// Every camera photo found by the last PrepareScanImage. StartScanImage only walks this
        /// list, so PrepareScanImage must run first or the scan finds nothing.
        /// </summary>
        List<PhotoRecord> AllPhotoslist;

        /// <summary>
        /// 设置压缩文件备份路径
        /// </summary>
        /// <param name="saveDir"></param>
        /// <returns></returns>
        public bool SetSavePath(string saveDir)
        {
            // Builds <saveDir>\<year-month-day>\<UDID> as the backup root for StartCompressImage.
            // Returns false only when building or creating the folder throws.
            try
            {
                DateTime NowTime = DateTime.Now;
                string strTime = String.Format("{0}-{1}-{2}", NowTime.Year, NowTime.Month, NowTime.Day);
                //避免和历史压缩文件混淆,用时期作为文件夹
                SaveCompressDir = Path.Combine(saveDir, strTime);
                SaveCompressDir = Path.Combine(SaveCompressDir, device.UDID);
                if (!Directory.Exists(SaveCompressDir))
                {
                    Directory.CreateDirectory(SaveCompressDir);
                }
            }
            catch (Exception exc)
            {
                Loger.WriteLine("SetSavePath failed: " + exc.Message, LogLevel.ZALRELIN_DEBUG);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only sets the flag. The scan and compress loops check it once per photo, so the photo in
        /// progress finishes first, and each Start method resets the flag to false on entry.
        /// </summary>
        public void SetCancel()
        {
            bCancel = true;
        }

        /// <summary>
        /// 准备扫描图片，导出数据库，准备镜像文件
        /// </summary>
        public int PrepareScanImage()
        {
            Loger.WriteLine("Start PrepareScanImage", LogLevel.ZALRELIN_DEBUG);
            
            bool bret = true;
            AllPhotoslist.Clear();

            try
            {
                // Re-creates the backup folder if SetSavePath ran but the folder has since been
                // removed.
                if (!string.IsNullOrEmpty(SaveCompressDir))
                {
                    if (!Directory.Exists(SaveCompressDir))
                    {
                        Directory.CreateDirectory(SaveCompressDir);
                    }
                }

                //首先备份数据库
                bret = SavePhotoDB();
                // A false result means SavePhotoDB threw. Export failures that do not throw still
                // return true and only show up when the database is read below.
                if (!bret)
                {
                    Loger.WriteLine("StartScanImage SavePhotoDB failed!", LogLevel.ZALRELIN_DEBUG);
                    return 0;
                }

                //考迁移数据库，因为读的时候是1.0.1，与SavePhotoDB中的是1.1.0有冲突
                if (PhotoManger != null)
                {
                    // The earlier instance is disposed before being replaced so it does not keep
                    // its folder open.
                    PhotoManger.Dispose();
                    PhotoManger = null;
                }
                // Reopened on the exported file path rather than on the folder the constructor
                // used.
                PhotoManger = new PhotoDB5(DBPath, device.Info.ProductVersion);

                //获取扫描列表
                IList<PhotoRecord> CameralPhotoslist = PhotoManger.GetCameraPhotos();
                // A null or empty list leaves AllPhotoslist empty, and the method returns 0.
                if (CameralPhotoslist != null && CameralPhotoslist.Count > 0)
                {
                    AllPhotoslist.AddRange(CameralPhotoslist);
                }

            }
            catch (Exception e)
            {
                Loger.WriteLine("PrepareScanImage failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);
                // On any failure the list is emptied so that a following scan sees no photos.
                AllPhotoslist.Clear();
            }
            finally
            {
                // Runs even after the early return above, so the exported database and its -wal
                // and -shm copies never outlive this call. StartCompressOneTest re-creates the
                // folder when it needs it.
                try
                {
                    //删除临时数据库文件
                    if (Directory.Exists(DBDirPath))
                    {
                        Directory.Delete(DBDirPath, true);
                    }
                }
                catch (Exception e)
                {
                    Loger.WriteLine("Delete Compress Sql dir failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);
                }
            }

            Loger.WriteLine("End PrepareScanImage", LogLevel.ZALRELIN_DEBUG);

            // Number of camera photos found, which is how many StartScanImage will walk.
            return AllPhotoslist.Count;
        }

        /// <summary>
        /// 扫描iphone中的图片
        /// </summary>
        public List<PhotoRecord> StartScanImage(ScanAllCameraImagerChangedHandler scanCamera,
            CameraImagerChangedHandler NeedCompress, ISEProgress progress)
        {
            Loger.WriteLine("Start StartScanImage", LogLevel.ZALRELIN_DEBUG);

            bool bret = true;
            // Clears a cancel left over from an earlier run.
            bCancel = false;

            // Progress continues from whatever percentage the progress object already shows
            // instead of restarting at 0.
            int perSize = progress.SEProgressPercentage;

            try
            {
                CompressPhotoslist.Clear();
                BeforeTotalSize = 0;

                // With no photos, success and 100 are reported at once and the empty, freshly
                // cleared list is returned.
                if (AllPhotoslist.Count <= 0)
                {
                    progress.SESyncResult = SyncResult.Succeeded;
                    progress.OnSEProgress(100);
                    return CompressPhotoslist;
                }

                // Per-photo share of 100. With perSize 0 and 4 photos, step is 25 and progress
                // goes 25, 50, 75, then 100 clamped to 99. With perSize 60 the same photos give 85
                // and then 99 from the second photo on.
                double step = 100 / (AllPhotoslist.Count * 1.0);
                int nValue = 0;

                Loger.WriteLine("Scan image number: " + AllPhotoslist.Count.ToString(), LogLevel.ZALRELIN_DEBUG);
                foreach (PhotoRecord item in AllPhotoslist)
                {
                    // scanCamera is raised for every photo before the cancel check, so the photo
                    // on which a cancel is noticed is still reported.
                    if (scanCamera != null)
                    {
                        scanCamera(item);
                    }

                    // Breaking out still lets CompressTotalSize be computed from the photos
                    // selected so far.
                    if (bCancel)
                    {
                        progress.SESyncResult = SyncResult.Canceled;
                        break;
                    }

                    nValue++;
                    int value = perSize + (int)(step * nValue);

                    //简易防止卡死现象
                    if (value >= 100)
                        value = 99;

                    progress.OnSEProgress(value);

                    string filename = string.Empty;
                    try
                    {
                        // If Path.GetExtension throws on the device path, the photo is skipped.
                        filename = Path.GetExtension(item.path);
                    }
                    catch
                    {
                        Loger.WriteLine(item.path + " name is illegaled, continue next;", LogLevel.ZALRELIN_DEBUG);
                        continue;
                    }

                    // A case-insensitive substring test on the extension, so .JPG and .jpeg pass
                    // and extensions such as .png or .heic are skipped.
                    if (!filename.ToLower().Contains(".jpg") && !filename.ToLower().Contains(".jpeg"))
                    {
                        Loger.WriteLine("Because of Extension, can not compress file: " + item.path, LogLevel.ZALRELIN_DEBUG);
                        continue;
                    }

                    try
                    {
                        // Opens the file on the device through AFC, where fs.Length is its size.
                        // Files under 1,048,576 bytes are closed and skipped without reading.
                        Stream fs = FileSystem.Open(item.path, AFCFileMode.Read);
                        //压缩文件大于1M才压缩
                        if (fs.Length < 1024*1024)
                        {
                            fs.Close();
                            continue;
                        }

                        // IsNeedCompress reads 16 bytes from the stream, but fs.Length is
                        // unaffected, so the size added below is still the full file size.
                        if (IsNeedCompress(fs))
                        {
                            if (NeedCompress != null)
                            {
                                // The callback receives the original size before the photo is
                                // added to the selection.
                                NeedCompress(fs.Length, item);
                            }
                            CompressPhotoslist.Add(item);
                            BeforeTotalSize += fs.Length;
                        }

                        fs.Close();
                    }
                    catch (Exception e)
                    {
                        Loger.WriteLine(item.path + " failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);
                        continue;
                    }
                }

                // Turns the selected total into the estimated saving using Rate.
                CompressTotalSize = (long)(BeforeTotalSize * Rate);
            }
            catch (Exception e)
            {
                Loger.WriteLine("StartScanImage failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);

                // A failure of the whole scan discards every selection and records the message on
                // the progress object.
                CompressPhotoslist.Clear();
                progress.SEErrorText = e.Message;
                progress.SESyncResult = SyncResult.Failed;
                bret = false;
            }

            // After a cancel, the Canceled status set in the loop is kept.
            if (bret && !bCancel)
            {
                progress.SESyncResult = SyncResult.Succeeded;
            }

            // 100 is reported in every outcome, including cancel and failure.
            progress.OnSEProgress(100);

            Loger.WriteLine("End StartScanImage", LogLevel.ZALRELIN_DEBUG);

            return CompressPhotoslist;
        }

        /// <summary>
        /// Preview path: copies one photo into DBDirPath, recompresses it with the same routine as
        /// StartCompressImage and returns the result as an Image, with aftersize set to the
        /// compressed byte count. It returns null with aftersize 0 if the copy fails or anything
        /// throws, and the device file is never changed.
        /// </summary>
        public Image StartCompressOneTest(PhotoRecord item, out long aftersize)
        {
            aftersize = 0;

            try
            {
                string filename = string.Empty;
                try
                {
                    filename = Path.GetFileName(item.path);
                }
                catch (Exception e)
                {
                    // Fallback when Path.GetFileName throws: takes the text after the last '/', so
                    // /DCIM/100APPLE/IMG_0001.JPG gives IMG_0001.JPG.
                    int index = item.path.LastIndexOf('/');
                    filename = item.path.Substring(index + 1);

                    Loger.WriteLine(item.path + e.Message, LogLevel.ZALRELIN_DEBUG);
                }
                

                //备份原始文件
                string newpath = Path.Combine(DBDirPath,filename);
                // PrepareScanImage removes this folder after a scan.
                Directory.CreateDirectory(DBDirPath);
                bool bret = AFCFileServiceRubbishHelper.ExportFileToPC(FileSystem, item.path, newpath);

                if (bret)
                {
                    // An empty compression result makes Image.FromStream fail, which ends in the
                    // catch below and returns null.
                    byte[] newByte = CompressEveryImage(newpath);
                    aftersize = newByte.Length;

                    // The MemoryStream is not disposed because GDI+ needs the stream to stay alive
                    // for as long as the returned Image is used.
                    MemoryStream ms = new MemoryStream(newByte);
                    return Image.FromStream(ms);
                }
            }
            catch(Exception e)
            {
                Loger.WriteLine("StartCompressOneTest failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);
                aftersize = 0;
            }

            return null;
        }

        /// <summary>
        /// 压缩图片，中间专门有个备份文件夹
        /// </summary>
        public bool StartCompressImage(List<PhotoRecord> compresslist, 
            CameraImagerChangedHandler CompressChange, ISEProgress progress)
        {
            // Returns true if at least one photo was written back, and false otherwise.
            bool bret = false;
            bCancel = false;

            // A null or empty list counts as success without touching progress.
            if (compresslist == null || compresslist.Count <= 0)
            {
                progress.SESyncResult = SyncResult.Succeeded;
                return true;
            }

            int perSize = progress.SEProgressPercentage;

            try
            {
                string SavePath = string.Empty;

                // Uses the same per-photo progress share and 99 clamp as StartScanImage.
                double step = 100 / (compresslist.Count * 1.0);
                int nValue = 0;

                long BeforeSize = 0;
                long AfterSize = 0;

                Loger.WriteLine("Compress number: " + compresslist.Count.ToString(), LogLevel.ZALRELIN_DEBUG);
                foreach (PhotoRecord item in compresslist)
                {
                    if (bCancel)
                    {
                        progress.SESyncResult = SyncResult.Canceled;
                        break;
                    }

                    nValue++;
                    int value = perSize + (int)(step * nValue);

                    //简易防止卡死现象
                    if (value >= 100)
                        value = 99;

                    progress.OnSEProgress(value);

                    string filename = string.Empty;
                    try
                    {
                        filename = Path.GetFileName(item.path);
                        // The device folders are kept, so two photos of one name don't share a backup.
                        SavePath = Path.Combine(SaveCompressDir, item.path.TrimStart('/'));
                        // Mirrors the device folders under the save directory, so
                        // /DCIM/100APPLE/IMG_0001.JPG is backed up as
                        // <SaveCompressDir>\DCIM/100APPLE/IMG_0001.JPG.
                        Directory.CreateDirectory(Path.GetDirectoryName(SavePath));

                        //备份未经压缩的图片
                        bool isRet = AFCFileServiceRubbishHelper.ExportFileToPC(FileSystem, item.path, SavePath);

                        // If the backup copy could not be made, the photo is left untouched on the
                        // device.
                        if (isRet)
                        {
                            // The size of the backup, which is the original size, is captured
                            // before compression.
                            FileInfo info = new FileInfo(SavePath);

                            // Compresses from the backup file, so the device copy is overwritten
                            // only after a full original is on the PC.
                            byte[] newByte = CompressEveryImage(SavePath);
                            // An empty result means compression or EXIF splicing failed. In that
                            // case, or when the write fails, the photo counts toward no saving.
                            if (newByte != null && newByte.Length > 0 && AFCFileServiceRubbishHelper.ImportFileToDev(FileSystem, newByte, item.path))
                            {
                                // Only photos that were actually written back count toward the
                                // before and after totals.
                                BeforeSize += info.Length;
                                AfterSize += newByte.Length;
                                if (CompressChange != null)
                                {
                                    long changeSize = info.Length - newByte.Length;
                                    // Clamped to at least 1 so the callback always reports a
                                    // positive saving, even when recompression made the file
                                    // larger.
                                    if (changeSize <= 0) changeSize = 1;
                                    CompressChange(changeSize, item);
                                }

                                bret = true;
                            }

                            // Forces a collection after each photo to release image buffers before
                            // the next one.
                            GC.Collect();
                        }
                    }
                    catch
                    {
                        // Any exception in one photo's backup, compression or write-back is logged
                        // with this message, and the loop moves on.
                        Loger.WriteLine(item.path + " name is illegaled, continue next;", LogLevel.ZALRELIN_DEBUG);
                        continue;
                    }
                }

                //统计回节省了多少实际上的存储,也只是个估算值
                CompressTotalSize = BeforeSize - AfterSize;
            }
            catch (Exception e)
            {
                Loger.WriteLine("StartCompressImage failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);
                progress.SEErrorText = e.Message;
                bret = false;
            }

            if (bret && !bCancel)
            {
                progress.SESyncResult = SyncResult.Succeeded;
            }
            else
            {
                // After a cancel, the Canceled status set in the loop is kept rather than
                // overwritten with Succeeded or Failed.
                if(!bCancel)
                    progress.SESyncResult = SyncResult.Failed;
            }

            Loger.WriteLine("End StartCompressImage", LogLevel.ZALRELIN_DEBUG);

            // Can be true even after a cancel, when some photos were finished before it.
            return bret;
        }

        #region 压缩操作

        /// <summary>
        /// 压缩图片，但保留EXIF信息
        /// </summary>
        private byte[] CompressEveryImage(Stream fs)
        {
            // Stream variant. The header block is read from the start, the whole stream is
            // recompressed, and when both succeed the header bytes are inserted just before the
            // first FF DB pair in the compressed output.
            List<byte> newImage = new List<byte>();

            try
            {
                // On success GetImageHeadlist leaves Position at 0, so CompressionImage below
                // decodes from the start.
                byte[] EXIF2BytsList = GetImageHeadlist(fs);

                byte[] CompressionBytes = CompressionImage(fs, Quality);

                // A null or empty compressed result gives an empty array, which the compress
                // callers treat as failure.
                if (CompressionBytes != null && CompressionBytes.Length > 0)
                {
                    //获取2个字节后面的所有字节
                    try
                    {
                        if (EXIF2BytsList != null && EXIF2BytsList.Length > 0)
                        {
                            byte[] value1 = { 0xFF, 0xDB };
                            int Index = IOSUtils.FindIndex(CompressionBytes, value1, 0);
                            // If the FF DB pair is not found, nothing is added and the result is
                            // empty.
                            if (Index >= 0)
                            {
                                // For 5,000 compressed bytes with FF DB at index 20, the output is
                                // bytes 0–19, then the header block, then the 4,980 bytes from
                                // index 20 on.
                                int num = CompressionBytes.Length - Index;
                                byte[] EXIFBytsList = new byte[num];
                                byte[] DataByteList = new byte[Index];
                                Array.Copy(CompressionBytes, 0, DataByteList, 0, Index);
                                Array.Copy(CompressionBytes, Index, EXIFBytsList, 0, num);

                                //首先等到前面2个字节，然后后面的字节附后
                                newImage.AddRange(DataByteList);
                                newImage.AddRange(EXIF2BytsList);
                                newImage.AddRange(EXIFBytsList);
                            }
                        }
                        else
                        {
                            newImage.AddRange(CompressionBytes);
                        }
                    }
                    catch (Exception)
                    {
                        //如果异常，就直接压缩，不用加EXIF信息
                        newImage.AddRange(CompressionBytes);
                    }

                    // The caller's stream is closed here only on the path where compression
                    // produced bytes.
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("CompressEveryImage failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);

                // Any other failure gives an empty array.
                newImage.Clear();
            }

            return newImage.ToArray();
        }

        /// <summary>
        /// 压缩图片，但保留EXIF信息
        /// </summary>
        private byte[] CompressEveryImage(string filepath)
        {
            // File variant, used by both the preview and the compress paths. It first searches the
            // compressed output for the four bytes in value1 and, if they are there, returns the
            // output unchanged. Only when they are absent and a header block was read is that
            // block inserted before the first FF DB pair.
            List<byte> newImage = new List<byte>();

            try
            {
                byte[] EXIF2BytsList = GetImageHeadlist(filepath);

                byte[] CompressionBytes = CompressionImage(filepath, Quality);

                if (CompressionBytes != null && CompressionBytes.Length > 0)
                {
                    //获取2个字节后面的所有字节
                    try
                    {
                        //判断是否包含exif颜色信息
                        byte[] value1 = { 0x45, 0x78, 0x69, 0x66 };
                        int Index1 = IOSUtils.FindIndex(CompressionBytes, value1, 0);

                        //如果未找到就添加exif颜色信息
                        if (Index1 < 0 && EXIF2BytsList != null && EXIF2BytsList.Length > 0)
                        {
                            byte[] value = { 0xFF, 0xDB };
                            // If FF DB is missing here, nothing is added and the method returns an
                            // empty array.
                            int Index = IOSUtils.FindIndex(CompressionBytes, value, 0);
                            if (Index >= 0)
                            {
                                // Same split as the stream variant: for FF DB at index 20 of 5,000
                                // bytes, the output is bytes 0–19, then the header block, then
                                // bytes 20–4,999.
                                int num = CompressionBytes.Length - Index;
                                byte[] EXIFBytsList = new byte[num];
                                byte[] DataByteList = new byte[Index];
                                Array.Copy(CompressionBytes, 0, DataByteList, 0, Index);
                                Array.Copy(CompressionBytes, Index, EXIFBytsList, 0, num);

                                //首先等到前面2个字节，然后后面的字节附后
                                newImage.AddRange(DataByteList);
                                newImage.AddRange(EXIF2BytsList);
                                newImage.AddRange(EXIFBytsList);
                            }
                        }
                        else
                        {
                            // Reached when the four bytes were found or no header block was read;
                            // the compressed bytes are used as they are.
                            newImage.AddRange(CompressionBytes);
                        }
                    }
                    catch(Exception)
                    {
                        //如果异常，就直接压缩，不用加EXIF信息
                        newImage.AddRange(CompressionBytes);
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("CompressEveryImage failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);

                // Any failure, including a header read that throws, gives an empty array.
                newImage.Clear();
            }

            return newImage.ToArray();
        }

        /// <summary>
        /// 获取图片EXIF颜色，前面3个字节
        /// </summary>
        private byte[] GetImageHeadlist(string filepath)
        {
            // Copies a block from the original file. The big-endian 16-bit value at offsets 4–5
            // gives Tag, and Tag + 2 bytes are read starting at offset 2. For bytes 00 10 at
            // offsets 4–5, Tag is 16, len is 18, and bytes 2 through 19 are copied.
            List<Byte> EXIF2BytsList = new List<byte>();

            // Opened outside the try, so a missing or locked file throws to the caller, where
            // CompressEveryImage's outer catch turns it into an empty array.
            FileStream fs = new FileStream(filepath, FileMode.Open);
            try
            {
                //获取文件图片的格式
                fs.Position = 4;
                Byte[] imagehead = new Byte[2];
                fs.Read(imagehead, 0, 2);
                UInt16 Tag = (UInt16)((imagehead[0] << 8) | (imagehead[1] & 0xFF));
                fs.Position = 0;

                int len = Tag + 2;

                if (len > 0)
                {
                    fs.Position = 2;
                    byte[] EXIFBytsList = new byte[len];
                    fs.Read(EXIFBytsList, 0, len);

                    fs.Position = 0;

                    EXIF2BytsList.AddRange(EXIFBytsList);
                }

            }
            catch (Exception e)
            {
                Loger.WriteLine("GetImageHeadlist failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);

                // A failure gives an empty array, which makes the splice step use the compressed
                // bytes unchanged.
                EXIF2BytsList.Clear();
            }

            // Closed on both the success and the failure path.
            fs.Close();

            return EXIF2BytsList.ToArray();
        }

        /// <summary>
        /// Same layout read from a seekable stream. A null stream gives an empty array, and on
        /// success Position ends at 0, ready for decoding.
        /// </summary>
        private byte[] GetImageHeadlist(Stream input)
        {
            List<Byte> EXIF2BytsList = new List<byte>();

            if (input != null)
            {
                try
                {
                    //获取文件图片的格式
                    input.Position = 4;
                    Byte[] imagehead = new Byte[2];
                    input.Read(imagehead, 0, 2);
                    UInt16 Tag = (UInt16)((imagehead[0] << 8) | (imagehead[1] & 0xFF));
                    input.Position = 0;

                    // For Tag 16, 18 bytes are read starting at offset 2.
                    int len = Tag + 2;

                    if (len > 0)
                    {
                        input.Position = 2;
                        byte[] EXIFBytsList = new byte[len];
                        input.Read(EXIFBytsList, 0, len);

                        input.Position = 0;

                        EXIF2BytsList.AddRange(EXIFBytsList);
                    }

                }
                catch (Exception e)
                {
                    Loger.WriteLine("GetImageHeadlist failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);

                    EXIF2BytsList.Clear();
                }
            }
            return EXIF2BytsList.ToArray();
        }

        /// <summary>
        /// 替换数据库文件
        /// </summary>
        /// <returns></returns>
        private bool SavePhotoDB()
        {
            // Copies the device's /PhotoData/Photos.sqlite and its -wal and -shm companions to
            // DBPath and DBPath-wal/-shm, so the journal contents travel with the database when it
            // is opened on the PC.
            bool bret = true;

            try
            {
                string sqlfile = "/PhotoData/Photos.sqlite";
                string temp_walfile = "/PhotoData/Photos.sqlite-wal";
                string temp_shmfile = "/PhotoData/Photos.sqlite-shm";

                string savepath = DBPath;
                string temp_walpath = DBPath + "-wal";
                string temp_shmpath = DBPath + "-shm";

                try
                {
                    // Stale copies are removed first so that a failed export cannot leave an older
                    // file to be read. Failures in this cleanup are only logged.
                    if (File.Exists(savepath))
                    {
                        File.Delete(savepath);
                    }

                    if (File.Exists(temp_walpath))
                    {
                        File.Delete(temp_walpath);
                    }

                    if (File.Exists(temp_shmpath))
                    {
                        File.Delete(temp_shmpath);
                    }

                    string TempDir = Path.GetDirectoryName(savepath);
                    if (!Directory.Exists(TempDir))
                    {
                        Directory.CreateDirectory(TempDir);
                    }
                }
                catch (Exception e)
                {
                    Loger.WriteLine("SavePhotoDB Delete photos.sqlite failed:" + e.Message, LogLevel.ZALRELIN_DEBUG);
                }

                //备份并更新idle文件
                bool bIsok = AFCFileServiceRubbishHelper.ExportFileToPC(FileSystem, sqlfile, savepath);

                if (bIsok)
                {
                    // The companion files are copied only once the main database has arrived.
                    AFCFileServiceRubbishHelper.ExportFileToPC(FileSystem, temp_walfile, temp_walpath);
                    AFCFileServiceRubbishHelper.ExportFileToPC(FileSystem, temp_shmfile, temp_shmpath);
                }
                else
                {
                    //备份文件错误后重新获取FileSystem
                    Loger.WriteLine("ImageCompress export photo.db failed,use new filesystem", LogLevel.ZALRELIN_DEBUG);
                    // After a failed export, the file service is fetched from the device again and
                    // the export retried, up to two more times. The companion files are then
                    // exported whatever the outcome.
                    if (FileSystem != null)
                    {
                        FileSystem = device.FileService;
                    }

                    bIsok = AFCFileServiceRubbishHelper.ExportFileToPC(FileSystem, sqlfile, savepath);
                    if (!bIsok)
                    {
                        FileSystem = device.FileService;
                        AFCFileServiceRubbishHelper.ExportFileToPC(FileSystem, sqlfile, savepath);
                    }

                    AFCFileServiceRubbishHelper.ExportFileToPC(FileSystem, temp_walfile, temp_walpath);
                    AFCFileServiceRubbishHelper.ExportFileToPC(FileSystem, temp_shmfile, temp_shmpath);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("SavePhotoDB failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);
                bret = false;
            }

            // False only when an exception escapes; exports that come back false do not change it.
            return bret;
        }

        private bool IsNeedCompress(Stream file)
        {
            // Defaults to true: the photo is a candidate unless the four bytes in value appear
            // within the first 16 bytes or the read fails.
            bool bret = true;
            try
            {
                //获取文件图片的格式
                byte[] jgpbts = new byte[16];
                // Reads from the stream's current position, which is the start for a freshly
                // opened file.
                file.Read(jgpbts, 0, 16);
                byte[] value = new byte[] { 0x4A, 0x46, 0x49, 0x46 };//由[JFIF]开头
                int nResult = IOSUtils.FindIndex(jgpbts, value, 0);
                if (nResult >= 0)
                {
                    bret = false;
                }
            }
            catch(Exception e)
            {
                Loger.WriteLine("IsNeedCompress failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);

                bret = false;
            }

            return bret;
        }

        #endregion

        #region 压缩算法
        /// <summary>
        /// 图片文件形式压缩成byte数组
        /// </summary>
        private byte[] CompressionImage(string filepath, long quality)
        {
            // Decodes the file with GDI+ and re-encodes it in its own format at the given quality,
            // returning the bytes or null on any failure.
            byte[] ret=null;

            try
            {
                using (Image loFrom = Image.FromFile(filepath))
                {
                    // GetEncoder gives null when no installed encoder matches the format; the Save
                    // below then fails, and the catch returns null.
                    ImageCodecInfo ici = GetEncoder(loFrom.RawFormat);
                    System.Drawing.Imaging.Encoder ec = System.Drawing.Imaging.Encoder.Quality;
                    EncoderParameters ep = new EncoderParameters(1);
                    EncoderParameter eps = new EncoderParameter(ec, quality);
                    ep.Param[0] = eps;

                    using (MemoryStream stream = new MemoryStream())
                    {
                        loFrom.Save(stream, ici, ep);

                        ep.Dispose();
                        eps.Dispose();

                        ret = new byte[stream.Length];

                        // The bytes are copied out before the using block disposes the stream.
                        Array.Copy(stream.ToArray(), ret, stream.Length);

                        stream.Close();
                    }

                    loFrom.Dispose();
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("CompressionImage failed: " + filepath + e.Message, LogLevel.ZALRELIN_DEBUG);

                ret = null;
            }

            // Collects after each decode to release GDI+ image memory before the next photo.
            GC.Collect();

            return ret;
        }

        /// <summary>
        /// Same encoding from a stream. The stream must be open and positioned at the image start,
        /// which is where GetImageHeadlist(Stream) leaves it.
        /// </summary>
        private byte[] CompressionImage(Stream filestream, long quality)
        {
            try
            {
                using (Image loFrom = Image.FromStream(filestream))
                {
                    ImageCodecInfo ici = GetEncoder(loFrom.RawFormat);
                    System.Drawing.Imaging.Encoder ec = System.Drawing.Imaging.Encoder.Quality;
                    EncoderParameters ep = new EncoderParameters(1);
                    EncoderParameter eps = new EncoderParameter(ec, quality);
                    ep.Param[0] = eps;

                    using (MemoryStream stream = new MemoryStream())
                    {
                        loFrom.Save(stream, ici, ep);

                        ep.Dispose();
                        eps.Dispose();

                        return stream.ToArray();
                    }
                }
            }
            catch(Exception e)
            {
                Loger.WriteLine("CompressionImage failed: " + e.Message, LogLevel.ZALRELIN_DEBUG);

                return null;
            }
        }

        /// <summary>
        /// Matches the image's raw format GUID against the installed GDI+ encoders and returns null
        /// when none matches.
        /// </summary>
        private ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat imageformat)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == imageformat.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        #endregion

        #region 公共接口

        /// <summary>
        /// iPhone要被压缩图片总大小
        /// </summary>
        public long NeedCompressTotalSize
        {
            // Total original bytes of the last scan's selection; 0 before any scan.
            get
            {
                return BeforeTotalSize;
            }
        }

        /// <summary>
        /// iPhone预估压实际上清理回到的存储
        /// </summary>
        public long TryCompressTotalSize
        {
            // The estimate after StartScanImage, or the measured saving after StartCompressImage.
            get
            {
                return CompressTotalSize;
            }
        }

        public string PhotoLibraryPath
        {
            get
            {
                // Computed once as <GetMaxDisk()>\WIPE_TMPE_PHOTO\<UDID> and cached, so later
                // reads return the same folder.
                if (string.IsNullOrEmpty(backupPhotoDir))
                {
                    string tmpDir = Path.Combine(BackupAndRestore.GetMaxDisk(), "WIPE_TMPE_PHOTO");
                    backupPhotoDir = Path.Combine(tmpDir, device.UDID);
                }
                return backupPhotoDir;
            }
        }

        #endregion


    }
}
