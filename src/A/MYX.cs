/*
 * Reads a list of photos from a device location, picks the large JPEG files, backs each one up to
 * a local dated folder and writes a recompressed version back to the device while adding up the
 * bytes saved. ReqUpdateCleanInfo must run first: GetMediaInfoPath copies source files into a
 * temporary working folder, a ZRV built on that copy supplies _pAllFiles, and then the working
 * folder is deleted. GetMediaList filters _pAllFiles into _pSelectFileList. CleanupFileToLocal
 * then backs up and rewrites a given list under the folder set by SetBackupFolder. Both loops
 * report progress and status through the LEX object and stop early once Stop sets the shared
 * cancel flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.IO;


namespace A
{
    internal partial class MYX
    {

        /// <summary>
        /// GetMediaList multiplies the selected byte total by this factor to get MediaSize, so
        /// 10,000,000 selected bytes give 7,900,000.
        /// </summary>
        const double Rate = 0.79;
        /// <summary>
        /// Passed as the Encoder.Quality value when GetHeaderMergedJPGStream re-encodes a photo.
        /// </summary>
        const long JpegQuality = 55;


        private JVL pMediaInfo;

        /// <summary>
        /// Working folder for this media, built as TempRootPath, then a subfolder, then the current
        /// day, then pMediaInfo.I; ReqUpdateCleanInfo deletes it with everything under it.
        /// </summary>
        private string _TmpFilePath;

        /// <summary>
        /// A file path inside _TmpFilePath, not a folder: GetMediaInfoPath saves the main source
        /// copy under this name and puts the -wal and -shm copies beside it.
        /// </summary>
        private string _TmpPhotoPath;

        /// <summary>
        /// Location handle used for every copy and write-back; GetMediaInfoPath may replace it with
        /// a fresh one from pMediaInfo when a copy fails.
        /// </summary>
        private RVL _ELocation;


        /// <summary>
        /// Set by Stop and checked once per item by both loops; each loop clears it when it starts,
        /// so a Stop issued before a run has no effect on that run.
        /// </summary>
        private bool _bCleanupCanceled;


        private ZRV _TempLocalCache;


        /// <summary>
        /// Sum of the stream lengths of the files GetMediaList accepted.
        /// </summary>
        private long _lSelectedFileSize;

        /// <summary>
        /// GetMediaList sets this to the scaled selected size, and CleanupFileToLocal sets it to
        /// original bytes minus written-back bytes.
        /// </summary>
        private long _lMediaSize;

        /// <summary>
        /// Dated backup folder under the caller's folder; it stays empty until SetBackupFolder
        /// succeeds.
        /// </summary>
        private string _szMyTempPath;
        private string _sPic;

        /// <summary>
        /// Output of GetMediaList, cleared at the start of each run and cleared again on failure.
        /// </summary>
        private List<CIV.FIV> _pSelectFileList;

        /// <summary>
        /// Candidates filled by ReqUpdateCleanInfo; GetMediaList returns an empty list when this is
        /// empty.
        /// </summary>
        private List<CIV.FIV> _pAllFiles;

        /// <summary>
        /// Creates the working folder right away; _sPic is cleared before TempRootPath is read so
        /// that the first read builds the root path.
        /// </summary>
        public MYX(JVL pMediaInfo)
        {
            this.pMediaInfo = pMediaInfo;
            _sPic = string.Empty;

            string sStartUpPath = System.IO.Path.Combine(this.TempRootPath, HEX.I(16435));
            DateTime date = DateTime.Now;
            // The parts are not zero padded, so month 3, day 7 gives a folder name ending in -3-7.
            string sDate = string.Format("{0}-{1}-{2}", date.Year, date.Month, date.Day);

            _TmpFilePath = System.IO.Path.Combine(sStartUpPath, sDate);
            _TmpFilePath = System.IO.Path.Combine(_TmpFilePath, pMediaInfo.I);

            if (!System.IO.Directory.Exists(_TmpFilePath))
            {
                System.IO.Directory.CreateDirectory(this._TmpFilePath);
            }

            _TmpPhotoPath = System.IO.Path.Combine(_TmpFilePath, @"photo");

            _szMyTempPath = string.Empty;

            _ELocation = pMediaInfo.I;
            _bCleanupCanceled = false;
            _TempLocalCache = new ZRV(pMediaInfo, _TmpFilePath);

            _lSelectedFileSize = 0;
            _lMediaSize = 0;

            _pSelectFileList = new List<CIV.FIV>();

            _pSelectFileList.Clear();

            _pAllFiles = new List<CIV.FIV>();
            _pAllFiles.Clear();
        }

        /// <summary>
        /// Builds szFolder, then the current day, then pMediaInfo.I, and creates that folder if it
        /// is missing; it returns false and logs any exception, such as an invalid or inaccessible
        /// folder.
        /// </summary>
        public bool SetBackupFolder(string szFolder)
        {
            try
            {
                //crate folder to local date and mediaID
                DateTime date = DateTime.Now;
                string sDate = string.Format("{0}-{1}-{2}", date.Year, date.Month, date.Day);
                _szMyTempPath = Path.Combine(szFolder, sDate);
                this._szMyTempPath = System.IO.Path.Combine(this._szMyTempPath, pMediaInfo.I);

                if (!System.IO.Directory.Exists(this._szMyTempPath))
                {
                    System.IO.Directory.CreateDirectory(this._szMyTempPath);
                }
            }
            catch (Exception e)
            {
                JKN.I("Method SetBackupFolder: exception(" + e.Message, MKN.Debug);
                return false;

            }



            return true;
        }

        /// <summary>
        /// Only raises the flag; a running loop notices it at its next item, and the item already
        /// in progress is finished.
        /// </summary>
        public void Stop()
        {
            this._bCleanupCanceled = true;
        }

        /// <summary>
        /// Returns how many file entries were read, and 0 when the source copy fails or an
        /// exception clears the list, so a zero count does not tell failure apart from an empty
        /// source.
        /// </summary>
        public int ReqUpdateCleanInfo()
        {
            JKN.I("ReqUpdateCleanInfo Started", MKN.Debug);

            bool vRet = true;

            this._pAllFiles.Clear();

            try
            {
                // Recreates the backup folder if it was removed after SetBackupFolder; nothing
                // happens when SetBackupFolder was never called.
                if ((!string.IsNullOrEmpty(this._szMyTempPath)) && (!System.IO.Directory.Exists(this._szMyTempPath)))
                {
                    System.IO.Directory.CreateDirectory(this._szMyTempPath);
                }

                vRet = this.GetMediaInfoPath();
                if (!vRet)
                {
                    JKN.I(HEX.I(15003), MKN.Debug);
                    return 0;
                }

                // The previous cache is disposed before a new one is opened over the fresh copy at
                // _TmpPhotoPath.
                if (this._TempLocalCache != null)
                {
                    this._TempLocalCache.Dispose();
                    this._TempLocalCache = XFX.I;
                }

                this._TempLocalCache = new ZRV(this.pMediaInfo, this._TmpPhotoPath);
                IList<CIV.FIV> pFiles = this._TempLocalCache.BL();
                if (pFiles != null)
                {
                    if (pFiles.Count > 0)
                    {
                        this._pAllFiles.AddRange(pFiles);
                    }
                }
            }
            catch (Exception ex)
            {
                JKN.I("ReqUpdateCleanInfo - " + ex.Message, MKN.Debug);
                //if error occure, clear list
                this._pAllFiles.Clear();
            }
            finally
            {
                // Runs even after the early return 0 and deletes the whole working folder,
                // including the photo copy the cache just read.
                try
                {
                    if (System.IO.Directory.Exists(this._TmpFilePath))
                    {
                        System.IO.Directory.Delete(this._TmpFilePath, true);
                    }
                }
                catch (Exception ex)
                {
                    JKN.I("ReqUpdateCleanInfo - Delete Directory fail " + ex.Message, MKN.Debug);
                }

            }

            JKN.I("ReqUpdateCleanInfo Finished", MKN.Debug);
            return _pAllFiles.Count;
        }

        /// <summary>
        /// Checks each candidate, reports progress between pSyncObj.EQ and 99, and keeps JPEG files
        /// of at least 1 MiB whose stream passes ge; the status ends as OK, Cancel or Fail, and
        /// progress is always set to 100 at the end.
        /// </summary>
        public List<CIV.FIV> GetMediaList(AYX pMediaInfoCB, JYX pProgCB, LEX pSyncObj)
        {
            JKN.I("GetMediaList Started", MKN.Debug);

            bool vRet = true;

            this._bCleanupCanceled = false;

            int nStartPos = pSyncObj.EQ;

            try
            {
                this._pSelectFileList.Clear();
                this._lSelectedFileSize = 0;
                if (this._pAllFiles.Count <= 0)
                {
                    return this._pSelectFileList;
                }

                // Each file adds an equal share; with a start of 10 and 4 files, the values are
                // 35, 60, 85 and then 110, which is held at 99.
                double dPercent = 100.0 / (this._pAllFiles.Count * 1.0);


                var nCnt = 0;

                JKN.I("_pAllFiles.Count - " + this._pAllFiles.Count.ToString(), MKN.Debug);
                foreach (CIV.FIV pInfo in this._pAllFiles)
                {
                    if (pMediaInfoCB != null)
                    {
                        // The info callback fires for every visited file, including the one at
                        // which a cancel is noticed.
                        pMediaInfoCB(pInfo);
                    }

                    if (this._bCleanupCanceled)
                    {
                        pSyncObj.YQ = PRN.Cancel;
                        break;
                    }
                    nCnt++;

                    int nPercent = nStartPos + (int)(dPercent * nCnt);

                    // 100 is kept back for the final HQ(100) call after the loop.
                    if (nPercent >= 100)
                    {
                      nPercent = 99;
                    }
                    pSyncObj.HQ(nPercent);

                    string szExt=string.Empty;
                    try
                    {
                        szExt = System.IO.Path.GetExtension(pInfo.BL);
                    }
                    catch
                    {
                        JKN.I(pInfo.BL + "-is not file name", MKN.Debug);
                        continue;
                    }

                    // Both checks are needed because ".jpeg" does not contain ".jpg"; the ToLower
                    // calls make ".JPG" match as well.
                    if (!szExt.ToLower().Contains(".jpg"))
                    {
                        if (!szExt.ToLower().Contains(".jpeg"))
                        {
                            JKN.I("GetMediaList - is not jpg/jpeg file - " + pInfo.BL, MKN.Debug);
                            continue;
                        }
                    }

                    try
                    {
                        System.IO.Stream s = this._ELocation.QL(pInfo.BL, VVL.Photo);

                        // Streams shorter than 1,048,576 bytes are closed and skipped without a
                        // callback.
                        if(s.Length < 1024 * 1024)
                        {
                            s.Close();
                            continue;
                        }


                        bool rbRet = this.ge(s);

                        if (rbRet)
                        {

                            if (pProgCB != null)
                            {
                                // Gets the full stream length of the accepted file.
                                pProgCB(s.Length, pInfo);
                            }

                            _pSelectFileList.Add(pInfo);

                            this._lSelectedFileSize += s.Length;
                        }
                        s.Close();
                    }
                    catch (Exception ex)
                    {
                        JKN.I(pInfo.BL + ", " + ex.Message, MKN.Debug);
                        continue;
                    }

                }

                // Computed only when the loop finishes or breaks on cancel without an exception.
                this._lMediaSize = (long)(this._lSelectedFileSize * Rate);
            }
            catch (Exception e)
            {
                JKN.I("Method CleanUp: exception(" + e.Message, MKN.Debug);
                this._pSelectFileList.Clear();
                pSyncObj.GQ = e.Message;
                pSyncObj.YQ = PRN.Fail;
                vRet = false;
            }

            // On cancel the status set inside the loop stays as Cancel; on failure it stays as
            // Fail.
            if (vRet && !this._bCleanupCanceled)
            {
                pSyncObj.YQ = PRN.OK;
            }

            pSyncObj.HQ(100);

            JKN.I("GetMediaList Finished", MKN.Debug);

            return this._pSelectFileList;
        }

        /// <summary>
        /// Copies one device file into the working folder, reads it back through gb and returns it
        /// as an Image with its size, or null with a size of 0 when the copy fails or anything
        /// throws.
        /// </summary>
        public Image GetPhoto(CIV.FIV pFileInfo, out long lFileSizeByte)
        {
            lFileSizeByte = 0;
            try
            {
                string szFileName = string.Empty;
                int nPos;
                try
                {
                    szFileName = System.IO.Path.GetFileName(pFileInfo.BL);
                }
                catch (Exception ex)
                {
                    // Fallback when GetFileName throws: the text after the last '/' is used, so
                    // "/DCIM/a.jpg" gives "a.jpg".
                    nPos = pFileInfo.BL.LastIndexOf('/');
                    szFileName = pFileInfo.BL.Substring(nPos + 1);
                    JKN.I(pFileInfo.BL + ex.Message, MKN.Debug);
                }

                string szPictureFilePath = System.IO.Path.Combine(this._TmpFilePath, szFileName);
              
                bool vRet = KGX.Z(this._ELocation, pFileInfo.BL, szPictureFilePath);
                if (vRet)
                {

                    byte[] bFileByte = this.gb(szPictureFilePath);

                    //return image
                    lFileSizeByte = (int)QKX.I(bFileByte);
                    // The MemoryStream is left open because Image.FromStream needs its stream for
                    // as long as the image is used.
                    MemoryStream mStream = new MemoryStream(bFileByte);
                    Image pImage = Image.FromStream(mStream);

                    return pImage;
                }

            }
            catch (Exception e)
            {
                JKN.I("Method ICloudFileReceive: exception(" + e.Message, MKN.Debug);
                lFileSizeByte = 0;
            }

            return null;
        }

        /// <summary>
        /// Backs up each file, writes the re-read bytes back to the device and reports the bytes
        /// saved; it returns true if at least one file was written back and no outer exception
        /// happened.
        /// </summary>
        public bool CleanupFileToLocal(List<CIV.FIV> arrConts, JYX pProgCB, LEX pSyncObj)
        {
            bool vRet = false;
            this._bCleanupCanceled = false;
            // A null or empty list counts as success with OK status and leaves MediaSize
            // unchanged.
            if (arrConts == null || arrConts.Count <= 0)
            {
                pSyncObj.YQ = PRN.OK;
                return true;
            }

            int nStartPos = pSyncObj.EQ;
            try
            {

                string szBackupFile = string.Empty;

                double dPercent = 100.0 / (arrConts.Count * 1.0);
                var nCnt = 0;


                long lAllFileSize = 0;
                long lCleanupFileSize = 0;

                JKN.I("arrConts.Count - " + arrConts.Count.ToString(), MKN.Debug);
                foreach (CIV.FIV pInfo in arrConts)
                {
                    if (this._bCleanupCanceled)
                    {
                        pSyncObj.YQ = PRN.Cancel;
                        break;
                    }
                    nCnt++;

                    // Same progress scheme as GetMediaList, starting at pSyncObj.EQ and held at
                    // 99, but no final 100 is sent.
                    int nPercent = nStartPos + (int)(dPercent * nCnt);
                    if (nPercent >= 100)
                    {
                       nPercent = 99;
                    }
                    pSyncObj.HQ(nPercent);
                    String szFileName = string.Empty;
                    try
                    {
                        szFileName = System.IO.Path.GetFileName(pInfo.BL);

                        // The device folders are kept, so two photos of one name don't share a backup.
                        szBackupFile = System.IO.Path.Combine(this._szMyTempPath, pInfo.BL.TrimStart('/'));
                        // For a device path "/DCIM/100/a.jpg" the backup becomes
                        // _szMyTempPath\DCIM/100/a.jpg, and its folders are created first.
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(szBackupFile));

                        //copy file to local
                        bool rbRet = KGX.Z(this._ELocation, pInfo.BL, szBackupFile);

                         if (rbRet)
                         {
                             FileInfo fileInfo = new FileInfo(szBackupFile);
                             byte[] bFileByte = this.gb(szBackupFile);
                             // Only a file written back to the device counts toward the saving.
                             if (bFileByte != null && (int)QKX.I(bFileByte) > 0 && KGX.I(this._ELocation, bFileByte, pInfo.BL))
                             {
                                 lAllFileSize += fileInfo.Length;
                                 lCleanupFileSize += (int)QKX.I(bFileByte);

                                 if (pProgCB != null)
                                 {
                                     // Saving is the local backup length minus the written-back
                                     // size, raised to 1 when the result is zero or negative so
                                     // the callback always gets a positive number.
                                     long lFileSize = fileInfo.Length - (int)QKX.I(bFileByte);
                                     if (lFileSize <= 0)
                                     {
                                         lFileSize = 1;
                                     }
                                     pProgCB(lFileSize, pInfo);
                                 }
                                 
                                 // One success is enough to make the whole run report true, even
                                 // if later files fail.
                                 vRet = true;
                             }

                             System.GC.Collect();
                         }
                    }
                    catch
                    {
                        JKN.I(pInfo.BL + "-is not file name", MKN.Debug);
                        // Any failure on one file is logged and the loop moves on to the next
                        // file.
                        continue;
                    }
                }

                // With 3,000,000 original bytes and 1,200,000 bytes written back, MediaSize
                // becomes 1,800,000.
                this._lMediaSize = lAllFileSize - lCleanupFileSize;
            }
            catch (Exception e)
            {
                JKN.I("Method CleanupFileToLocal: exception(" + e.Message, MKN.Debug);

                pSyncObj.GQ = e.Message;
                vRet = false;
            }

            // A failed run that was not cancelled gets Fail status; pSyncObj.GQ holds the message
            // only when the outer block threw.
            if (vRet && !this._bCleanupCanceled)
            {
                pSyncObj.YQ = PRN.OK;
            }
            else
            {
                // A cancelled run keeps the Cancel status instead of being overwritten with OK or
                // Fail.
                if (!this._bCleanupCanceled)
                {
                    pSyncObj.YQ = PRN.Fail;
                }
            }

            JKN.I("CleanupFileToLocal Finished", MKN.Debug);

            return vRet;
        }

        /// <summary>
        /// recompress jpg stream and keep its first header segment
        /// </summary>
        private byte[] GetHeaderMergedJPGStream(System.IO.Stream pStream)
        {
            // Re-encodes the stream at JpegQuality and puts the source's first segment back in,
            // just before the first FF DB pair; the source stream is closed only when re-encoding
            // produced bytes.
            List<byte> pResult = new List<byte>();
            pResult.Clear();
            try
            {
                // The header is read first because GetJPGHeader resets the stream position to 0,
                // which lets the decoder start at the beginning.
                byte[] byHeader = this.GetJPGHeader(pStream);
                byte[] byImage = this.GetSmallJPGStream(pStream, JpegQuality);
                if (byImage != null && (int)QKX.I(byImage) > 0)
                {
                    try
                    {
                        if (byHeader != null && (int)QKX.I(byHeader) > 0)
                        {
                            // FF DB is the JPEG define-quantization-table marker.
                            byte[] byMarker = YEX.I(2);
                            byMarker[0] = 0xFF;
                            byMarker[1] = 0xDB;
                            int nPos = VEX.LL(byImage, byMarker, 0);
                            // When no FF DB pair is found, nothing is added and an empty array is
                            // returned even though re-encoding succeeded.
                            if (nPos >= 0)
                            {
                                // With a 50,000-byte image and nPos 20, the result is bytes 0–19,
                                // then the source header, then the last 49,980 bytes.
                                int nTailLen = (int)QKX.I(byImage) - nPos;
                                byte[] byTail = YEX.I(nTailLen);
                                byte[] byHead = YEX.I(nPos);
                                Array.Copy(byImage, 0, byHead, 0, nPos);
                                Array.Copy(byImage, nPos, byTail, 0, nTailLen);
                                pResult.AddRange(byHead);
                                pResult.AddRange(byHeader);
                                pResult.AddRange(byTail);
                            }
                        }
                        else
                        {
                            pResult.AddRange(byImage);
                        }
                    }
                    catch (Exception)
                    {
                        // If splicing throws, the plain re-encoded bytes are used without the
                        // header.
                        pResult.AddRange(byImage);
                    }
                    pStream.Flush();
                    pStream.Close();
                }
            }
            catch (Exception ex)
            {
                JKN.I(HEX.I(15786) + ex.Message, MKN.Debug);
                // Any outer failure gives an empty array.
                pResult.Clear();
            }
            return pResult.ToArray();
        }

        /// <summary>
        /// read first header segment of jpg file
        /// </summary>
        private byte[] GetJPGHeader(string szPath)
        {
            List<byte> pResult = new List<byte>();
            pResult.Clear();
            // Opened outside the try block, so a missing or locked file throws to the caller.
            FileStream pFStream = new FileStream(szPath, FileMode.Open);
            try
            {
                // Bytes 4 and 5 hold the big-endian length of the segment that starts at offset 2;
                // 0x12 0x34 gives 4660, so 4662 bytes are read from offset 2, which are the marker
                // plus the segment.
                pFStream.Position = 4;
                byte[] byLen = YEX.I(2);
                int nRead = pFStream.Read(byLen, 0, 2);
                ushort nSegLen = (ushort)(byLen[0] << 8 | byLen[1] & 0xFF);
                pFStream.Position = 0;
                int nHeaderLen = nSegLen + 2;
                if (nHeaderLen > 0)
                {
                    pFStream.Position = 2;
                    byte[] byHeader = YEX.I(nHeaderLen);
                    pFStream.Read(byHeader, 0, nHeaderLen);
                    pFStream.Position = 0;
                    pResult.AddRange(byHeader);
                }
            }
            catch (Exception ex)
            {
                JKN.I(HEX.I(15841) + ex.Message, MKN.Debug);
                pResult.Clear();
            }
            // Closed after the catch, so the stream is released both on success and after a logged
            // error.
            pFStream.Close();
            return pResult.ToArray();
        }

        /// <summary>
        /// read first header segment of jpg stream
        /// </summary>
        private byte[] GetJPGHeader(System.IO.Stream pStream)
        {
            List<byte> pResult = new List<byte>();
            pResult.Clear();
            if (pStream != null)
            {
                try
                {
                    // Same layout as the file overload; every exit from the try block leaves the
                    // position at 0 for the next reader.
                    pStream.Position = 4;
                    byte[] byLen = YEX.I(2);
                    int nRead = pStream.Read(byLen, 0, 2);
                    ushort nSegLen = (ushort)(byLen[0] << 8 | byLen[1] & 0xFF);
                    pStream.Position = 0;
                    int nHeaderLen = nSegLen + 2;
                    if (nHeaderLen > 0)
                    {
                        pStream.Position = 2;
                        byte[] byHeader = YEX.I(nHeaderLen);
                        pStream.Read(byHeader, 0, nHeaderLen);
                        pStream.Position = 0;
                        pResult.AddRange(byHeader);
                    }
                }
                catch (Exception ex)
                {
                    JKN.I(HEX.I(15841) + ex.Message, MKN.Debug);
                    pResult.Clear();
                }
            }
            return pResult.ToArray();
        }

        /// <summary>
        /// make jpg file to small picture
        /// </summary>
        private byte[] GetSmallJPGStream(string szPath, long lFactor)
        {
            // Decodes the file, saves it again at quality lFactor with the encoder matching its
            // own format, and returns those bytes; on any error it returns GEX.I.
            byte[] byImageByte = GEX.I;
            try
            {
                using (System.Drawing.Image inImage = System.Drawing.Image.FromFile(szPath))
                {
                    System.Drawing.Imaging.ImageCodecInfo[] vCodecInfo = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                    // GetEncoderInfo returns null when no encoder matches, so Save then throws and
                    // the catch is taken.
                    System.Drawing.Imaging.ImageCodecInfo vInfo = this.GetEncoderInfo(inImage.RawFormat);
                    System.Drawing.Imaging.Encoder vEncoder = System.Drawing.Imaging.Encoder.Quality;
                    System.Drawing.Imaging.EncoderParameters vEncoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                    System.Drawing.Imaging.EncoderParameter vEncoderParam = new System.Drawing.Imaging.EncoderParameter(vEncoder, lFactor);
                    vEncoderParams.Param[0] = vEncoderParam;
                    using (System.IO.MemoryStream pTmpImageStream = new System.IO.MemoryStream())
                    {
                        inImage.Save(pTmpImageStream, vInfo, vEncoderParams);

                        vEncoderParams.Dispose();
                        vEncoderParam.Dispose();

                        // extract fileStream from pTmpImageStream
                        byImageByte = YEX.I((int)pTmpImageStream.Length);
                        Array.Copy(pTmpImageStream.ToArray(), byImageByte, pTmpImageStream.Length);

                        pTmpImageStream.Close();
                    }
                    inImage.Dispose();
                }
            }
            catch (Exception ex)
            {
               JKN.I("GetSmallJPGStream - " + szPath + ex.Message, MKN.Debug);
               byImageByte = GEX.I;
            }

            System.GC.Collect();

            return byImageByte;
        }


        /// <summary>
        /// make jpg stream to small picture
        /// </summary>
        private byte[] GetSmallJPGStream(System.IO.Stream pStream, long lFactor)
        {

            try
            {
                // Decodes from the stream's current position, which is why
                // GetHeaderMergedJPGStream rewinds it first.
                using (System.Drawing.Image inImage = System.Drawing.Image.FromStream(pStream))
                {
                    System.Drawing.Imaging.ImageCodecInfo[] vCodecInfo = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                    System.Drawing.Imaging.ImageCodecInfo vInfo = this.GetEncoderInfo(inImage.RawFormat);
                    System.Drawing.Imaging.Encoder vEncoder = System.Drawing.Imaging.Encoder.Quality;
                    System.Drawing.Imaging.EncoderParameters vEncoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                    System.Drawing.Imaging.EncoderParameter vEncoderParam = new System.Drawing.Imaging.EncoderParameter(vEncoder, lFactor);
                    vEncoderParams.Param[0] = vEncoderParam;
                    using (System.IO.MemoryStream pTmpImageStream = new System.IO.MemoryStream())
                    {
                        inImage.Save(pTmpImageStream, vInfo, vEncoderParams);

                        vEncoderParams.Dispose();
                        vEncoderParam.Dispose();

                        // ToArray copies the encoded bytes before the using block disposes the
                        // MemoryStream.
                        return pTmpImageStream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                JKN.I("GetSmallJPGStream - " + ex.Message, MKN.Debug);
                // Any decode or encode failure gives GEX.I.
                return GEX.I;
            }
        }

        /// <summary>
        /// Matches an installed encoder by comparing its FormatID with the format Guid.
        /// </summary>
        private System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(System.Drawing.Imaging.ImageFormat pFormat)
        {
            System.Drawing.Imaging.ImageCodecInfo[] vCodecInfo = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            foreach (System.Drawing.Imaging.ImageCodecInfo vInfo in vCodecInfo)
            {
                if (vInfo.FormatID == pFormat.Guid)
                {
                    return vInfo;
                }
            }

            // not found
            return null;
        }

        public long SelectedFileSize
        {
            get
            {
                // Only GetMediaList sets this.
                return _lSelectedFileSize;
            }
        }

        public long MediaSize
        {
            get
            {
                return _lMediaSize;
            }
        }

        /// <summary>
        /// Built on first read from DYX.fr(), a fixed subfolder and pMediaInfo.I, then kept in
        /// _sPic.
        /// </summary>
        public string TempRootPath
        {
            get
            {
                if (string.IsNullOrEmpty(_sPic))
                {
                    string sRootPath = System.IO.Path.Combine(DYX.fr(), HEX.I(16404));
                    _sPic = System.IO.Path.Combine(sRootPath, pMediaInfo.I);
                }
                return _sPic;
            }
        }

        #region supporting methods

        /// <summary>
        /// Copies the source file and its -wal and -shm companions to _TmpPhotoPath, deleting stale
        /// copies first; the result depends only on whether a main copy succeeded, and companion
        /// copy results are ignored.
        /// </summary>
        private bool GetMediaInfoPath()
        {
            bool vRet = true;
            try
            {
                string szSrcPath = HEX.I(15892);
                string szSrcWalPath = HEX.I(15941);
                string szSrcShmPath = HEX.I(15998);
                string szSavePath = this._TmpPhotoPath;


                string szWalSavePath = szSavePath + "-wal";
                string szShmSavePath = szSavePath + "-shm";

                // Cleanup errors are logged and swallowed so that the copy is still attempted.
                try
                {
                    if (File.Exists(szSavePath))
                    {
                        File.Delete(szSavePath);
                    }

                    if (File.Exists(szWalSavePath))
                    {
                        File.Delete(szWalSavePath);
                    }

                    if (File.Exists(szShmSavePath))
                    {
                        File.Delete(szShmSavePath);
                    }

                    var szDir = Path.GetDirectoryName(szSavePath);

                    if (!Directory.Exists(szDir))
                    {
                        Directory.CreateDirectory(szDir);
                    }
                }
                catch (Exception ex)
                {
                    JKN.I("WorkSpace.GetMediaInfoPath - " + ex.Message, MKN.Debug);
                }


                bool rbRetDB = false;
                rbRetDB = KGX.Z(this._ELocation, szSrcPath, szSavePath);
                if (rbRetDB)
                {
                    // Companions are copied only after the main copy succeeds on this path.
                    bool rbRetWal = KGX.Z(this._ELocation, szSrcWalPath, szWalSavePath);
                    bool rbRetSHMal = KGX.Z(this._ELocation, szSrcShmPath, szShmSavePath);
                }
                else
                {
                    JKN.I(HEX.I(16154), MKN.Debug);
                    // Falls back to a fresh location from pMediaInfo and retries; the method
                    // returns false when every copy failed.
                    if (this._ELocation != null)
                    {
                        // The first retry uses a fresh location only when the current one is not
                        // null.
                        this._ELocation = this.pMediaInfo.I;
                    }
                    rbRetDB = KGX.Z(this._ELocation, szSrcPath, szSavePath);
                    if (!rbRetDB)
                    {
                        this._ELocation = this.pMediaInfo.I;
                        // The third attempt always takes a fresh location, and its result becomes
                        // the return value.
                        bool rbRetRetry = KGX.Z(this._ELocation, szSrcPath, szSavePath);
                        vRet = rbRetRetry;
                    }
                    // On the retry path the companions are copied whether or not a retry
                    // succeeded.
                    bool rbRetWal = KGX.Z(this._ELocation, szSrcWalPath, szWalSavePath);
                    bool rbRetSHMal = KGX.Z(this._ELocation, szSrcShmPath, szShmSavePath);
                }
            }
            catch (Exception ex)
            {
                JKN.I("GetMMSAttachPath - " + ex.Message, MKN.Debug);
                vRet = false;
            }

            return vRet;
        }

        #endregion supporting methods
    }
}
