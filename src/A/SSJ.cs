/*
 * Finds large JPEG photos on a device and rewrites them at lower quality, keeping a copy of each
 * original on the desktop. The constructor prepares a dated virtual folder under the working path.
 * gh copies the device's sqlite database and its side files into that folder, reads the candidate
 * list, and then deletes the folder. The list method filters those candidates by extension, a 1 MB
 * minimum size and a content check, summing their sizes. The batch method copies each original to
 * the backup path set by I(string) and writes a recompressed version back to the device, and a
 * cancel call sets a flag that both loops check before each file.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace A {
    partial class SSJ {
        /// <summary>
        /// Share of the total size assumed to be saved, used only for the estimate after listing:
        /// 10,000,000 bytes of candidates give an estimate of 7,900,000.
        /// </summary>
        const double Rate = 0.79;
        /// <summary>
        /// Quality level that CompressJpeg passes to the encoder through ReduceQuality.
        /// </summary>
        const long JpegQuality = 55;

        XYE deviceInfo;

        // 가상화 폴더
        string virtualPath;

        // 가상화 폴더의 sqlite 파일
        string virtualSqlitePath;

        /// <summary>
        /// Handle for reads and writes on the device; CreateVirtualStep may replace it with a fresh
        /// one from deviceInfo when an extraction fails, and later reads then use the new handle.
        /// </summary>
        OYE deviceFs;

        // 처리 취소.
        bool RecoveryCheck;

        /// <summary>
        /// Database over the virtual folder; gh disposes it and reopens it on the extracted sqlite
        /// file before querying.
        /// </summary>
        WWF database;

        // 대상 데이터의 총 크기.
        long VirtualSize;
        /// <summary>
        /// Holds the estimated saving after the list pass and the actual saving after the batch
        /// pass; it is read through Z.
        /// </summary>
        long savedSize;

        // 원본을 백업할 경로/ 날짜/ Device명.
        string RecoveredDesktopPath;
        /// <summary>
        /// Cache for WorkingPath; an empty value means the path has not been built yet.
        /// </summary>
        string workingPath;

        // 처리 대상 데이터.
        List<BWF.AWF> ids;
        /// <summary>
        /// Candidates read from the database by gh. The list pass walks this list, so gh must run
        /// first.
        /// </summary>
        List<BWF.AWF> recoveryQueryFile;

        public SSJ(XYE device) {
            deviceInfo = device;
            // Cleared so that WorkingPath, read on the next statement, builds the path from the
            // deviceInfo assigned just above.
            workingPath = string.Empty;

            // 작업 폴더/ year-month-day / Device명 이 곧 Device의 가상화 폴더가 된다.
            string strWorking = Path.Combine(WorkingPath, WTJ.I(16435));

            DateTime dtInfo = DateTime.Now;
            // The virtual folder and the backup folder use this same day format, so all runs on
            // one day share one folder per device.
            string strDay = string.Format(WTJ.I(14894), dtInfo.Year, dtInfo.Month, dtInfo.Day);

            virtualPath = Path.Combine(strWorking, strDay);
            virtualPath = Path.Combine(virtualPath, device.I);

            if (!Directory.Exists(virtualPath)) {
                DirectoryInfo objInfo = Directory.CreateDirectory(virtualPath);
            }

            // The sqlite copy sits inside the virtual folder, so deleting that folder in gh also
            // removes the extracted database.
            virtualSqlitePath = Path.Combine(virtualPath, WTJ.I(16478));

            RecoveredDesktopPath = string.Empty;
            deviceFs = device.I;
            RecoveryCheck = false;

            // Opened on the virtual folder at construction; gh replaces it before any query runs.
            database = new WWF(virtualPath, device.I.I);
            VirtualSize = 0;
            savedSize = 0;

            ids = new List<BWF.AWF>();
            ids.Clear();

            recoveryQueryFile = new List<BWF.AWF>();
            recoveryQueryFile.Clear();
        }

        /// <summary>
        /// Sets the backup root for the batch pass to backupPath/day/device name and creates it,
        /// returning false after logging if that fails. Call it before the batch method, which
        /// builds every backup path from this value.
        /// </summary>
        public bool I(string backupPath) {
            try {
                DateTime dtInfo = DateTime.Now;
                string strDay = string.Format(WTJ.I(14894), dtInfo.Year, dtInfo.Month, dtInfo.Day);

                RecoveredDesktopPath = Path.Combine(backupPath, strDay);
                RecoveredDesktopPath = Path.Combine(RecoveredDesktopPath, deviceInfo.I);

                // Backup 할 경로가 없다면 만들자.
                if (!Directory.Exists(RecoveredDesktopPath)) {
                    DirectoryInfo objInfo = Directory.CreateDirectory(RecoveredDesktopPath);
                }
            } catch (Exception ex) {
                VPK.I(AUJ.I(WTJ.I(14917), ex.Message), UPK.Info);
                return false;
            }

            return true;
        }


        /// <summary>
        /// 처리 중지
        /// </summary>
        public void I() {
            // Only raises a flag. The loops stop at their next per-file check, so the file already
            // in progress finishes first.
            RecoveryCheck = true;
        }

        /// <summary>
        /// 가상화 폴더의 DB에서 대상 목록을 가져온다.
        /// </summary>
        /// <returns></returns>
        public int gh() {
            // Returns the number of candidates read, or 0 when extraction or the query fails; in
            // every case the finally block removes the virtual folder.
            VPK.I(WTJ.I(14958), UPK.Info);

            bool bResult = true;
            recoveryQueryFile.Clear();

            try {
                // The backup folder is re-created only when I(string) has already set a path.
                if (!string.IsNullOrEmpty(RecoveredDesktopPath)) {
                    if (!Directory.Exists(RecoveredDesktopPath)) {
                        DirectoryInfo jpgInfo = Directory.CreateDirectory(RecoveredDesktopPath);
                    }
                }

                // 가상화 폴더 생성.
                bResult = CreateVirtualStep();
                // A failed extraction ends the call with 0, and the finally block still deletes
                // the virtual folder.
                if (!bResult) {
                    VPK.I(WTJ.I(15003), UPK.Info);
                    return 0;
                }

                // The earlier handle is released before a new one is opened on the freshly
                // extracted file.
                if (database != null) {
                    database.Dispose();
                    database = null;
                }

                // 추출한 sqlite 파일로 DB Open.
                database = new WWF(virtualSqlitePath, deviceInfo.I.I);

                // 대상자를 선별한다. 
                IList<BWF.AWF> qryfiles = database.EB();

                if (qryfiles != null) {
                    if (qryfiles.Count > 0) {
                        recoveryQueryFile.AddRange(qryfiles);
                    }
                }
            } catch (Exception ex) {
                VPK.I(AUJ.I(WTJ.I(15072), ex.Message), UPK.Info);
                // A failure part-way leaves no partial list, so the count returned is 0.
                recoveryQueryFile.Clear();
            } finally {

                // 가상화폴더 지우기.
                try {
                    if (Directory.Exists(virtualPath)) {
                        // The recursive delete removes the extracted sqlite, wal and shm copies
                        // along with any other files already copied into the folder.
                        Directory.Delete(virtualPath, true);
                    }
                } catch (Exception ex) {
                    VPK.I(AUJ.I(WTJ.I(15123), ex.Message), UPK.Info);
                }
            }

            VPK.I(WTJ.I(15188), UPK.Info);
            return recoveryQueryFile.Count;
        }

        public List<BWF.AWF> I(USJ itemFound, TSJ itemProgress, ISEProgress status) {
            // Filters the candidates from gh. Each candidate goes to itemFound before the checks,
            // and each kept file goes to itemProgress with its byte size. Progress starts from the
            // caller's current percentage.
            VPK.I(WTJ.I(15229), UPK.Info);

            bool bResult = true;
            // Reset so that a cancel left over from an earlier run does not stop this one at once.
            RecoveryCheck = false;

            int preProgress = status.SEProgressPercentage;

            try {
                // 대상 리스트 ids를 초기화 한다.
                ids.Clear();
                VirtualSize = 0;

                // When gh found nothing, the empty list is returned before any status is set and
                // before progress reaches 100.
                if (recoveryQueryFile.Count <= 0) {
                    return ids;
                }

                // Percent per file: with 4 candidates it is 25, so progress from 0 goes 25, 50,
                // 75, then 100 capped to 99. The 100 is sent once after the loop.
                double fileCount = 100.00 / (recoveryQueryFile.Count * 1.0);
                int idx = 0;

                VPK.I(AUJ.I(WTJ.I(15270), recoveryQueryFile.Count.ToString()), UPK.Info);

                foreach (BWF.AWF model in recoveryQueryFile) {
                    // Callback 호출 : UI에 현재 목록 출력.
                    if (itemFound != null) {
                        // Every candidate reaches the UI, including ones the checks below later
                        // drop.
                        itemFound(model);
                    }

                    // 프로세스 취소.
                    if (RecoveryCheck) {
                        // This canceled status stays, because completion is set only when the flag
                        // is clear.
                        status.SESyncResult = IHK.CanceledForRecovery;
                        break;
                    }

                    idx++;
                    int prog = preProgress + (Int32)(fileCount * idx);
                    if (prog >= 100) {
                        prog = 99; //100%출력을 방지하기 위함.
                    }
                    status.OnSEProgress(prog);

                    string ext = string.Empty;
                    try {
                        ext = Path.GetExtension(model.EB);
                    } catch {
                        VPK.I(AUJ.I(model.EB, WTJ.I(15309)), UPK.Info);
                        continue;
                    }
                    // Only extensions that contain one of two fixed strings pass; ToLower makes
                    // the test case-insensitive.
                    if (
                            !ext.ToLower().Contains(WTJ.I(15378)) &&
                            !ext.ToLower().Contains(WTJ.I(15387)))
                    {
                        VPK.I(AUJ.I(WTJ.I(15398), model.EB), UPK.Info);
                        continue;
                    }


                    // 파일 Stream반환받은 뒤 체크한다.
                    try {
                        Stream sm = deviceFs.DB(model.EB, IYE.Read);
                        // Files under 1,048,576 bytes are skipped, and the stream is closed before
                        // moving on.
                        if (sm.Length < 1024 * 1024)   //1mb보다 작다면은/
                        {
                            sm.Close(); continue;
                        }

                        // Jpeg인가 검사.
                        bool bMatch = gj(sm);
                        // Only matching files are added to the result and counted in VirtualSize.
                        if (bMatch) {

                            if (itemProgress != null) {
                                itemProgress(sm.Length, model);
                            }

                            ids.Add(model);

                            // 대상 용량 합계.
                            VirtualSize += sm.Length;
                        }

                        sm.Close();
                    } catch (Exception ex) {
                        // A read failure drops only this file, and the loop goes on.
                        VPK.I(GUJ.I(model.EB, WTJ.I(15489), ex.Message), UPK.Info);
                        continue;
                    }
                }

                // 예상 절감 용량.
                savedSize = (long)(VirtualSize * Rate);
            } catch (Exception ex) {
                VPK.I(AUJ.I(WTJ.I(15508), ex.Message), UPK.Info);
                // On an unexpected failure the result is emptied, and the error text and failure
                // status are set.
                ids.Clear();

                // 실패.
                status.SEErrorText = ex.Message;
                status.SESyncResult = IHK.FailRecovery;
                bResult = false;
            }

            // 완료.
            if (bResult && !RecoveryCheck) {
                status.SESyncResult = IHK.CompleteRecovery;
            }

            // Sent on completion, cancel and failure alike.
            status.OnSEProgress(100);

            VPK.I(WTJ.I(15555), UPK.Info);

            return ids;
        }

        /// <summary>
        /// 파일을 가상화 폴더로 추출하고, 화질을 낮춘 이미지를 반환한다.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="size"></param>
        public Image I(BWF.AWF file, out long size) {
            // Copies the file into the virtual folder under its bare name and recompresses it. It
            // returns the result as an Image, with size set to the compressed byte count. On any
            // failure it returns null with size 0.
            size = 0;

            try {
                string fileName = string.Empty;
                try {
                    fileName = Path.GetFileName(file.EB);
                } catch (Exception ex) {
                    // Fallback for names that Path rejects: the text after the last slash is used,
                    // or the whole string when there is no slash (index -1 + 1 = 0).
                    int ndx = file.EB.LastIndexOf('/');
                    fileName = file.EB.Substring(ndx + 1);
                    VPK.I(AUJ.I(file.EB, ex.Message), UPK.Info);
                }

                string recSavePath = Path.Combine(virtualPath, fileName);
                bool bResult = ASJ.Z(deviceFs, file.EB, recSavePath);

                if (bResult) {
                    byte[] GX = gg(recSavePath);
                    size = GX.Length;


                    // The stream is left open because Image.FromStream needs it for as long as the
                    // image is used.
                    MemoryStream ms = new MemoryStream(GX);
                    Image recImage = Image.FromStream(ms);

                    return recImage;
                }
            } catch (Exception ex) {
                VPK.I(AUJ.I(WTJ.I(15592), ex.Message), UPK.Info);
                size = 0;
            }

            return null;
        }

        /// <summary>
        /// 원본 파일을 백업 경로로 추출한 뒤, 화질을 낮춘 파일을 디바이스에 다시 쓴다.
        /// </summary>
        /// <param name="files"></param>
        /// <param name="itemProgress"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool I(List<BWF.AWF> files, TSJ itemProgress, ISEProgress status) {
            // Returns true when at least one file was written back. A null or empty list counts as
            // complete, with nothing done.
            bool bResult = false;

            RecoveryCheck = false;

            // 대상이 없다면
            if (files == null || files.Count <= 0) {
                status.SESyncResult = IHK.CompleteRecovery;
                return true;
            }

            int preProgress = status.SEProgressPercentage;

            try {
                string backupfilepath = string.Empty;

                // Same progress formula and 99 cap as the list pass, but no final 100 is sent
                // here.
                double fileCount = 100.00 / (files.Count * 1.0);
                int idx = 0;

                // Totals include only files written back, so the saving is original bytes minus
                // new bytes: 5,000,000 and 2,000,000 give 3,000,000.
                long totalBackupSize = 0;
                long sumGenSize = 0;

                VPK.I(AUJ.I(WTJ.I(15651), files.Count.ToString()), UPK.Info);

                foreach (BWF.AWF pOt in files) {
                    // 프로세스 취소.
                    if (RecoveryCheck) {
                        status.SESyncResult = IHK.CanceledForRecovery;
                        break;
                    }

                    idx++;
                    int prog = preProgress + (Int32)(fileCount * idx);
                    if (prog >= 100) {
                        prog = 99; //100%출력을 방지하기 위함.
                    }

                    status.OnSEProgress(prog);


                    string FM = string.Empty;
                    try {
                        FM = Path.GetFileName(pOt.EB);
                        // The device folders are kept, so two photos of one name don't share a backup.
                        backupfilepath = Path.Combine(RecoveredDesktopPath, pOt.EB.TrimStart('/'));
                        // Creates the mirrored device subfolders under the backup root, so
                        // /DCIM/100APPLE/IMG_0001.JPG lands in
                        // backupRoot/DCIM/100APPLE/IMG_0001.JPG.
                        Directory.CreateDirectory(Path.GetDirectoryName(backupfilepath));

                        // 원본 파일을 백업 경로로 추출한다.
                        bool fileCheck = ASJ.Z(deviceFs, pOt.EB, backupfilepath);

                        if (fileCheck) {
                            FileInfo file = new FileInfo(backupfilepath);

                            // Recompression reads the backup copy, so the device file is
                            // overwritten only after its original is on disk.
                            byte[] bJpeg = gg(backupfilepath);
                            if (bJpeg != null) {
                                // Only a file written back to the device counts toward the saving.
                                if (bJpeg.Length > 0 && ASJ.I(deviceFs, bJpeg, pOt.EB)) {
                                    totalBackupSize += file.Length;
                                    sumGenSize += bJpeg.Length;

                                    if (itemProgress != null) {
                                        // Bytes saved for this file, raised to at least 1 when the
                                        // new file is not smaller; a 3,000,000-byte original with
                                        // a 1,200,000-byte result reports 1,800,000.
                                        long genSize = file.Length - bJpeg.Length;
                                        if (genSize <= 0) {
                                            genSize = 1;
                                        }
                                        itemProgress(genSize, pOt);
                                    }


                                    //성공.
                                    bResult = true;
                                }
                            }

                            GC.Collect();
                        }
                    } catch {
                        // Any failure for one file, including the backup copy, skips that file and
                        // leaves the totals unchanged.
                        VPK.I(AUJ.I(pOt.EB, WTJ.I(15309)), UPK.Info);
                        continue;
                    }
                }

                // 절감된 용량.
                savedSize = totalBackupSize - sumGenSize;
            } catch (Exception ex) {
                VPK.I(AUJ.I(WTJ.I(15686), ex.Message), UPK.Info);


                // 실패.
                status.SEErrorText = ex.Message;
                bResult = false;
            }

            // Completion needs at least one success and no cancel, so a run where every file
            // failed ends as a failure.
            if (bResult && !RecoveryCheck) {
                status.SESyncResult = IHK.CompleteRecovery;
            } else {
                // On cancel, the canceled status set in the loop is kept.
                if (!RecoveryCheck) {
                    status.SESyncResult = IHK.FailRecovery;
                }
            }

            VPK.I(WTJ.I(15741), UPK.Info);

            return bResult;
        }

        /// <summary>
        /// Jpeg의 화질을 낮추고, 원본의 ExifHeader를 0xFFDB 앞에 다시 넣는다.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private byte[] CompressJpeg(Stream stream) {
            List<byte> lResult = new List<byte>();
            lResult.Clear();

            try {
                // Read before decoding; ReadExifHeader sets the position back to 0, so the decoder
                // then starts at the beginning of the stream.
                byte[] exifHeader = ReadExifHeader(stream);
                byte[] compressed = ReduceQuality(stream, JpegQuality);
                if (compressed != null) {
                    if (compressed.Length > 0) {
                        try {
                            if (exifHeader != null && exifHeader.Length > 0) {
                                byte[] marker = new byte[2];
                                marker[0] = 0xFF;
                                marker[1] = 0xDB;
                                // Splits the encoder output at its first FF DB (quantization
                                // table) marker and inserts the original header segment there,
                                // keeping the encoder's own leading bytes in front.
                                int markerIndex = KTJ.BB(compressed, marker, 0);
                                // When a header was read but no FF DB pair is found, nothing is
                                // added and the returned array is empty.
                                if (markerIndex >= 0) {
                                    int tailLength = compressed.Length - markerIndex;
                                    byte[] tail = new byte[tailLength];
                                    byte[] head = new byte[markerIndex];
                                    Array.Copy(compressed, 0, head, 0, markerIndex);
                                    Array.Copy(compressed, markerIndex, tail, 0, tailLength);
                                    lResult.AddRange(head);
                                    lResult.AddRange(exifHeader);
                                    lResult.AddRange(tail);
                                }
                            } else {
                                lResult.AddRange(compressed);
                            }
                        } catch (Exception) {
                            // If the splice throws, the plain compressed bytes are used instead.
                            lResult.AddRange(compressed);
                        }

                        // The caller's stream is closed here only when encoding produced bytes.
                        stream.Flush();
                        stream.Close();
                    }
                }
            } catch (Exception ex) {
                VPK.I(AUJ.I(WTJ.I(15786), ex.Message), UPK.Info);
                // Any failure outside the splice returns an empty array.
                lResult.Clear();
            }

            return lResult.ToArray();
        }

        /// <summary>
        /// Jpeg 파일에서 FFD8 다음의 헤더 세그먼트(마커 + 길이 + 데이터)를 읽는다.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private byte[] ReadExifHeader(string path) {
            List<byte> lResult = new List<byte>();
            lResult.Clear();

            // The file is opened outside the try, so a missing file throws to the caller instead
            // of giving an empty array.
            FileStream fs = new FileStream(path, FileMode.Open);
            try {
                //ExifHeader가 있는 Length이다. 
                fs.Position = 4;

                byte[] buf = new byte[2];
                Int32 readSize = fs.Read(buf, 0, 2);

                // Big-endian length at offsets 4-5, which is the length of the first segment after
                // FF D8; the bytes 0x00 0x10 give 16.
                UInt16 jpegExifHeaderLength = (UInt16)(((buf[0] << 8)) | (buf[1] & 0xFF));
                fs.Position = 0;

                // 마커(2byte) + 세그먼트 길이만큼 읽어야함.
                Int32 jpegExifHeaderPositionPlusLength = jpegExifHeaderLength + 2;
                // With a length of 16, 16 + 2 = 18 bytes are read from offset 2: the 2-byte marker
                // plus the segment, whose length already counts its own 2 length bytes.
                if (jpegExifHeaderPositionPlusLength > 0) {
                    fs.Position = 2; // FFD8. 2만큼 건너뛰고.

                    byte[] arrprefixbyte = new byte[jpegExifHeaderPositionPlusLength];
                    fs.Read(arrprefixbyte, 0, jpegExifHeaderPositionPlusLength);

                    fs.Position = 0;

                    // 읽은 헤더 세그먼트 추가.
                    lResult.AddRange(arrprefixbyte);
                }
            } catch (Exception ex) {
                VPK.I(AUJ.I(WTJ.I(15841), ex.Message), UPK.Info);
                lResult.Clear();
            }

            fs.Close();

            return lResult.ToArray();
        }

        /// <summary>
        /// Jpeg Stream에서 FFD8 다음의 헤더 세그먼트(마커 + 길이 + 데이터)를 읽는다.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private byte[] ReadExifHeader(Stream stream) {
            List<byte> lResult = new List<byte>();
            lResult.Clear();

            // A null stream gives an empty array. The stream must be seekable, and on success its
            // position is back at 0 for the next reader.
            if (stream != null) {
                try {
                    stream.Position = 4;
                    byte[] buf = new byte[2];

                    Int32 readSize = stream.Read(buf, 0, 2);

                    UInt16 jpegExifHeaderLength = (UInt16)(((buf[0] << 8)) | (buf[1] & 0xFF));
                    stream.Position = 0;

                    // 마커(2byte) + 세그먼트 길이만큼 읽어야함.
                    Int32 jpegExifHeaderPositionPlusLength = jpegExifHeaderLength + 2;
                    if (jpegExifHeaderPositionPlusLength > 0) {
                        stream.Position = 2; // FFD8. 2만큼 건너뛰고.

                        byte[] arrprefixbyte = new byte[jpegExifHeaderPositionPlusLength];
                        readSize = stream.Read(arrprefixbyte, 0, jpegExifHeaderPositionPlusLength);

                        stream.Position = 0;

                        // 읽은 헤더 세그먼트 추가.
                        lResult.AddRange(arrprefixbyte);
                    }
                } catch (Exception ex) {
                    VPK.I(AUJ.I(WTJ.I(15841), ex.Message), UPK.Info);
                    lResult.Clear();
                }
            }

            return lResult.ToArray();
        }

        /// <summary>
        /// 디바이스의 sqlite 파일(및 부속 파일)을 가상화 폴더로 추출한다.
        /// </summary>
        /// <returns></returns>
        private bool CreateVirtualStep() {
            // Returns false only when the main sqlite file fails on both retries or an exception
            // escapes; the wal and shm results do not affect the result.
            bool bResult = true;

            try {
                string sqlPath = WTJ.I(15892);
                string sqlWalPath = WTJ.I(15941);
                string sqlShmPath = WTJ.I(15998);

                string strOriginSqlSavePath = virtualSqlitePath;
                string walSavePath = AUJ.I(virtualSqlitePath, WTJ.I(16055));
                string shmSavePath = AUJ.I(virtualSqlitePath, WTJ.I(16064));

                // 이전 파일 삭제 후 폴더 생성
                try {
                    // Earlier copies are deleted so that an old side file never sits beside a
                    // freshly extracted database.
                    if (File.Exists(strOriginSqlSavePath)) {
                        File.Delete(strOriginSqlSavePath);
                    }

                    if (File.Exists(walSavePath)) {
                        File.Delete(walSavePath);
                    }
                    if (File.Exists(shmSavePath)) {
                        File.Delete(shmSavePath);
                    }


                    string dirPath = Path.GetDirectoryName(strOriginSqlSavePath);

                    if (!Directory.Exists(dirPath)) {
                        DirectoryInfo sqlInfo = Directory.CreateDirectory(dirPath);
                    }
                } catch (Exception ex) {
                    // Cleanup errors are only logged, and extraction still runs.
                    VPK.I(AUJ.I(WTJ.I(16073), ex.Message), UPK.Info);
                }

                // sqlite 추출.
                bool bResult1 = false;

                bResult1 = ASJ.Z(deviceFs, sqlPath, strOriginSqlSavePath);

                if (bResult1) {
                    bool bResult2 = ASJ.Z(deviceFs, sqlWalPath, walSavePath);
                    ASJ.Z(deviceFs, sqlShmPath, shmSavePath);
                } else {
                    VPK.I(WTJ.I(16154), UPK.Info);

                    // 연결을 다시 하고
                    if (deviceFs != null) {
                        // Takes a fresh handle from deviceInfo before the retry; that handle then
                        // serves every later device read in this object.
                        deviceFs = deviceInfo.I;
                    }
                    bResult1 = ASJ.Z(deviceFs, sqlPath, strOriginSqlSavePath);

                    //1차
                    if (!bResult1) {
                        deviceFs = deviceInfo.I;

                        //2차
                        bool bRetry = ASJ.Z(deviceFs, sqlPath, strOriginSqlSavePath);
                        // Only the second retry sets the result; if the first retry succeeded, the
                        // result stays true.
                        bResult = bRetry;
                    }

                    bool bResult2 = ASJ.Z(deviceFs, sqlWalPath, walSavePath);

                    bool bResult3 = ASJ.Z(deviceFs, sqlShmPath, shmSavePath);
                }
            }
            // 가상화 구조 구성 실패
            catch (Exception ex) {

                VPK.I(AUJ.I(WTJ.I(16265), ex.Message), UPK.Info);
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// 이미지 원본파일 -> 지정 퀄리티로 용량 줄이기
        /// </summary>
        /// <param name="file"></param>
        /// <param name="pQuality"></param>
        /// <returns></returns>
        private byte[] ReduceQuality(string file, Int64 pQuality) {
            // Starts as YTJ.I and falls back to it on any failure.
            byte[] retFile = YTJ.I;

            try {
                using (Image imageOrg = Image.FromFile(file)) {
                    ImageCodecInfo[] ImageEncoders = ImageCodecInfo.GetImageEncoders();
                    // The encoder is chosen from the source's own format, so the quality setting
                    // goes to that format's encoder.
                    ImageCodecInfo ici = GetImageEncoder(imageOrg.RawFormat);

                    System.Drawing.Imaging.Encoder qualityEncoder = System.Drawing.Imaging.Encoder.Quality;
                    EncoderParameters eps = new EncoderParameters(1);
                    EncoderParameter ep = new EncoderParameter(qualityEncoder, pQuality);
                    eps.Param[0] = ep;
                    using (MemoryStream ms = new MemoryStream()) {
                        imageOrg.Save(ms, ici, eps);

                        eps.Dispose();
                        ep.Dispose();

                        retFile = new byte[ms.Length];
                        Array.Copy(ms.ToArray(), retFile, ms.Length);

                        ms.Close();
                    }

                    imageOrg.Dispose();
                }
            } catch (Exception ex) {
                VPK.I(GUJ.I(WTJ.I(16353), file, ex.Message), UPK.Info);
                retFile = YTJ.I;
            }

            GC.Collect();

            return retFile;
        }

        /// <summary>
        /// 이미지 Stream -> 지정 퀄리티로 용량 줄이기
        /// </summary>
        /// <param name="fStream"></param>
        /// <param name="pQuality"></param>
        /// <returns></returns>
        private byte[] ReduceQuality(Stream fStream, Int64 pQuality) {
            try {
                // Decodes from the stream's current position, which ReadExifHeader has set back to
                // 0.
                using (Image imageOrg = Image.FromStream(fStream)) {
                    ImageCodecInfo[] ImageEncoders = ImageCodecInfo.GetImageEncoders();
                    ImageCodecInfo ici = GetImageEncoder(imageOrg.RawFormat);

                    System.Drawing.Imaging.Encoder qualityEncoder = System.Drawing.Imaging.Encoder.Quality;
                    EncoderParameters eps = new EncoderParameters(1);
                    EncoderParameter ep = new EncoderParameter(qualityEncoder, pQuality);
                    eps.Param[0] = ep;

                    using (MemoryStream ms = new MemoryStream()) {
                        imageOrg.Save(ms, ici, eps);

                        eps.Dispose();
                        ep.Dispose();

                        return ms.ToArray();
                    }
                }
            } catch (Exception ex) {
                VPK.I(AUJ.I(WTJ.I(16353), ex.Message), UPK.Info);
                return YTJ.I;
            }
        }

        /// <summary>
        /// Matches encoders on the format GUID and returns null when no installed encoder handles
        /// the format.
        /// </summary>
        private ImageCodecInfo GetImageEncoder(ImageFormat pFormat) {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

            foreach (ImageCodecInfo CodecInfo in codecs) {
                if (CodecInfo.FormatID == pFormat.Guid) {
                    return CodecInfo;
                }
            }

            return null;
        }

        #region 프로퍼티

        /// <summary>
        /// 대상 데이터 총 용량
        /// </summary>
        public long TotalSize {
            // Sum of the kept candidates from the last list pass.
            get { return VirtualSize; }
        }

        /// <summary>
        /// 절감 용량
        /// </summary>
        public long Z {
            // Holds the estimate after listing and the actual saving after the batch.
            get { return savedSize; }
        }

        /// <summary>
        /// 작업 경로
        /// </summary>
        public string WorkingPath {
            get {
                // Built once on first read from ESJ.fw() plus a fixed folder and the device name,
                // then cached.
                if (string.IsNullOrEmpty(workingPath)) {
                    string strWorking = Path.Combine(ESJ.fw(), WTJ.I(16404));
                    workingPath = Path.Combine(strWorking, deviceInfo.I);
                }

                return workingPath;
            }
        }
        #endregion
    }
}
