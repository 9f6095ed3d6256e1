/*
 * Finds and deletes leftover message files on a device by comparing what its folders hold against
 * two SQLite databases copied into a local work folder. The scan copies the databases, lists six
 * device folders, then sorts entries in three passes. First-folder files count as rubbish when
 * they lack a matching row in the records database. Third-to-fifth-folder files count as rubbish
 * when their path contains no entry read from the links database. Every second-folder file is
 * added, and sixth-folder results are added as listed. The scan stores the file system handle that
 * the delete method reuses, and the cancel method sets a flag that the loops check and tells ASJ
 * to stop.
 */
namespace A {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.IO;
    using System.Threading;
    using ZALRELIN.Device;

    internal class CTJ {
        private XYE device;
        private string workFolder;
        /// <summary>
        /// Reused across scans: the scan clears and refills this same object and returns it, so a
        /// list handed out earlier changes on the next scan.
        /// </summary>
        private PTJ rubbishFiles;
        /// <summary>
        /// Set by the cancel method and read after each item's scanning callback; the scan and
        /// delete methods reset it when they start.
        /// </summary>
        private bool cancelled;
        /// <summary>
        /// Query run against the copied records database; the first pass looks up each listed
        /// first-folder file in its result.
        /// </summary>
        public static string dl = WTJ.I(22196);
        /// <summary>
        /// Set by the scan from the device; the delete method falls back to the device only when no
        /// scan has set it.
        /// </summary>
        private OYE fileSystem;
        /// <summary>
        /// Command text for the links database; the first column of its rows supplies the paths
        /// that mark candidates as referenced.
        /// </summary>
        public static string Z = WTJ.I(22768);

        public CTJ(XYE device) {
            this.device = device;
            rubbishFiles = new PTJ();
            cancelled = false;
            // The work folder path is built once per instance from the device; each scan deletes
            // and recreates the folder.
            workFolder = HUJ.I(ESJ.Z(), WTJ.I(14880), this.device.I, WTJ.I(22173));
            if (!System.IO.Directory.Exists(workFolder)) {
                string parentFolder = System.IO.Path.GetDirectoryName(workFolder);
                System.IO.Directory.CreateDirectory(parentFolder);
                System.IO.Directory.CreateDirectory(workFolder);
            }
        }

        /// <summary>
        /// Cancel: sets the flag the loops poll and, once a scan has set the file system, passes
        /// true to ASJ so its listing stops too.
        /// </summary>
        public bool I() {
            cancelled = true;
            if (fileSystem != null) {
                ASJ.I(fileSystem, true);
            }

            return true;
        }

        /// <summary>
        /// Turns the first column of every query row into a Msg item, taking name and size from the
        /// device file system and reporting each through onScanning. Any failure is logged and the
        /// items built so far are returned.
        /// </summary>
        private List<QTJ> ReadRecordFiles(string databasePath, string query, OPC onScanning) {
            List<QTJ> files = new List<QTJ>();
            try {
                if (File.Exists(databasePath)) {
                    using (DataTable records = CTJ.I(databasePath, query)) {
                        if (records != null) {
                            if (records.Rows.Count > 0) {
                                int index = 0;
                                while (index < records.Rows.Count) {
                                    DataRow row = records.Rows[index];
                                    string path = row[0].ToString();
                                    GYE info = this.fileSystem.DB(path);
                                    QTJ item = new QTJ();
                                    item.I = info.BE;
                                    item.AB = path;
                                    item.BB = RubbishFileType.Msg;
                                    item.Z = info.GAB;
                                    files.Add(item);
                                    if (onScanning != null) {
                                        onScanning.Invoke(null, item);
                                    }

                                    // The cancel check comes after the item is added and reported,
                                    // so a cancelled read still includes that row.
                                    if (this.cancelled) {
                                        break;
                                    }

                                    index++;
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                VPK.I(AUJ.I(WTJ.I(19163), ex.Message), UPK.I);
            }

            return files;
        }

        /// <summary>
        /// Scan. Returns the shared list even on failure; the outcome goes to
        /// progress.SESyncResult, and the local success flag only picks that value.
        /// </summary>
        public PTJ I(ISEProgress progress, NPC onFound, OPC onScanning) {
            VPK.I(WTJ.I(19224), UPK.I);
            bool success = true;
            this.rubbishFiles.Clear();
            this.rubbishFiles.TotalFileSize = 0L;
            this.fileSystem = this.device.I;
            // Passing false clears any stop left in ASJ by an earlier cancel, before listing
            // starts.
            ASJ.I(this.fileSystem, false);
            this.cancelled = false;
            // Clearing the work folder removes copies left by an earlier scan, including one that
            // failed before its own cleanup; errors here are ignored.
            try {
                if (Directory.Exists(this.workFolder)) {
                    Directory.Delete(this.workFolder, true);
                }

                Directory.CreateDirectory(this.workFolder);
            } catch {
            }

            try {
                // Each database is fetched together with two further files into the work folder.
                // Only the first file of each trio is opened later, and the File.Exists checks
                // decide whether its pass runs at all.
                string recordsDatabase = Path.Combine(this.workFolder, WTJ.I(19301));
                string recordsSidecar = Path.Combine(this.workFolder, WTJ.I(19344));
                string recordsExtra = Path.Combine(this.workFolder, WTJ.I(19395));
                ASJ.Z(this.fileSystem, WTJ.I(19446), recordsDatabase);
                ASJ.Z(this.fileSystem, WTJ.I(19535), recordsSidecar);
                ASJ.Z(this.fileSystem, WTJ.I(19632), recordsExtra);
                VPK.I(WTJ.I(19729), UPK.I);
                string linksDatabase = Path.Combine(this.workFolder, WTJ.I(16478));
                string linksSidecar = Path.Combine(this.workFolder, WTJ.I(19848));
                string linksExtra = Path.Combine(this.workFolder, WTJ.I(19883));
                ASJ.Z(this.fileSystem, WTJ.I(15892), linksDatabase);
                ASJ.Z(this.fileSystem, WTJ.I(15998), linksSidecar);
                ASJ.Z(this.fileSystem, WTJ.I(15941), linksExtra);
                VPK.I(WTJ.I(19918), UPK.I);
                // Before each folder is listed, a zero-size item holding the folder path is sent
                // to onScanning, so listeners see which folder is being walked.
                string primaryFolder = WTJ.I(20025);
                QTJ folderItem = new QTJ();
                folderItem.I = Path.GetFileName(primaryFolder);
                folderItem.AB = primaryFolder;
                folderItem.BB = RubbishFileType.Msg;
                folderItem.Z = 0L;
                if (onScanning != null) {
                    onScanning.Invoke(string.Empty, folderItem);
                }

                string[] primaryFiles = ASJ.I(this.fileSystem, primaryFolder, null, null, onScanning);
                int primaryCount = primaryFiles.Length;
                VPK.I(AUJ.I(WTJ.I(20068), primaryCount.ToString()), UPK.I);
                // Listing raises progress to 30 in steps of five, one step per folder.
                progress.OnSEProgress(5);
                string secondaryFolder = WTJ.I(20254);
                folderItem = new QTJ();
                folderItem.I = Path.GetFileName(secondaryFolder);
                folderItem.AB = secondaryFolder;
                folderItem.BB = RubbishFileType.Msg;
                folderItem.Z = 0L;
                if (onScanning != null) {
                    onScanning.Invoke(string.Empty, folderItem);
                }

                string[] secondaryFiles = ASJ.I(this.fileSystem, secondaryFolder, null, null, onScanning);
                int secondaryCount = secondaryFiles.Length;
                VPK.I(AUJ.I(WTJ.I(20295), secondaryCount.ToString()), UPK.I);
                progress.OnSEProgress(10);
                string thirdFolder = WTJ.I(20479);
                folderItem = new QTJ();
                folderItem.I = Path.GetFileName(thirdFolder);
                folderItem.AB = thirdFolder;
                folderItem.BB = RubbishFileType.Msg;
                folderItem.Z = 0L;
                if (onScanning != null) {
                    onScanning.Invoke(string.Empty, folderItem);
                }

                // The third and fourth folders are listed with the same two-entry list; their
                // results, together with the fifth folder's, form the candidates checked against
                // the links database.
                string[] thirdFiles = ASJ.I(this.fileSystem, thirdFolder, new string[] { WTJ.I(20490), WTJ.I(20501) }, null, onScanning);
                int thirdCount = thirdFiles.Length;
                VPK.I(AUJ.I(WTJ.I(20512), thirdCount.ToString()), UPK.I);
                progress.OnSEProgress(15);
                List<string> candidateFiles = new List<string>();
                candidateFiles.AddRange(thirdFiles);
                string fourthFolder = WTJ.I(20666);
                folderItem = new QTJ();
                folderItem.I = Path.GetFileName(fourthFolder);
                folderItem.AB = fourthFolder;
                folderItem.BB = RubbishFileType.Msg;
                folderItem.Z = 0L;
                if (onScanning != null) {
                    onScanning.Invoke(string.Empty, folderItem);
                }

                string[] fourthFiles = ASJ.I(this.fileSystem, fourthFolder, new string[] { WTJ.I(20490), WTJ.I(20501) }, null, onScanning);
                int fourthCount = fourthFiles.Length;
                VPK.I(AUJ.I(WTJ.I(20701), fourthCount.ToString()), UPK.I);
                progress.OnSEProgress(20);
                candidateFiles.AddRange(fourthFiles);
                List<string> fifthPatterns = new List<string>();
                string fifthFolder = WTJ.I(20879);
                folderItem = new QTJ();
                folderItem.I = Path.GetFileName(fifthFolder);
                folderItem.AB = fifthFolder;
                folderItem.BB = RubbishFileType.Msg;
                folderItem.Z = 0L;
                if (onScanning != null) {
                    onScanning.Invoke(string.Empty, folderItem);
                }

                // The fifth folder is listed with an empty first list and an eight-entry second
                // list.
                string[] fifthFiles = ASJ.I(this.fileSystem, fifthFolder, fifthPatterns.ToArray(), new string[] {
                        WTJ.I(15378),
                        WTJ.I(20900),
                        WTJ.I(15387),
                        WTJ.I(20909),
                        WTJ.I(20918),
                        WTJ.I(20927),
                        WTJ.I(20936),
                        WTJ.I(20945)
                }, onScanning);
                int fifthCount = fifthFiles.Length;
                VPK.I(AUJ.I(WTJ.I(20954), fifthCount.ToString()), UPK.I);
                progress.OnSEProgress(25);
                candidateFiles.AddRange(fifthFiles);
                string sixthFolder = WTJ.I(21118);
                folderItem = new QTJ();
                folderItem.I = Path.GetFileName(sixthFolder);
                folderItem.AB = sixthFolder;
                folderItem.BB = RubbishFileType.Msg;
                folderItem.Z = 0L;
                if (onScanning != null) {
                    onScanning.Invoke(string.Empty, folderItem);
                }

                // Sixth-folder results need no database check: they join the result directly and
                // add their total size.
                PTJ directFiles = ASJ.I(this.fileSystem, sixthFolder, RubbishFileType.Msg, onFound, onScanning, string.Empty);
                VPK.I(NUJ.I(WTJ.I(21147), directFiles.Count), UPK.I);
                this.rubbishFiles.AddRange(directFiles);
                this.rubbishFiles.TotalFileSize = this.rubbishFiles.TotalFileSize + directFiles.TotalFileSize;
                progress.OnSEProgress(30);
                // The remaining 70 points are spread over every listed file. Example: 10 primary,
                // 20 candidate, 5 secondary and 5 direct files give a total of 40 and a step of
                // 1.75; after 8 processed files progress is 30 + (int)14.0 = 44. Direct files are
                // counted but not iterated, so the per-item value stays below 100 when any exist,
                // and the final call sets 100.
                int total = primaryFiles.Length + candidateFiles.Count + secondaryFiles.Length + directFiles.Count;
                int processed = 0;
                double step = 0.0;
                if (total > 0) {
                    step = 70.0 / (double)total;
                }

                int baseProgress = 30;
                int offset = 0;
                try {
                    // The first pass runs only when the records database arrived; without it,
                    // first-folder files are neither checked nor added.
                    if (File.Exists(recordsDatabase)) {
                        using (DataTable records = CTJ.I(recordsDatabase, dl)) {
                            for (int index = 0; index < primaryFiles.Length; index++) {
                                string path = primaryFiles[index];
                                GYE info = this.fileSystem.DB(path);
                                QTJ item = new QTJ();
                                item.I = info.BE;
                                item.AB = path;
                                item.BB = RubbishFileType.Msg;
                                item.Z = info.GAB;
                                if (onScanning != null) {
                                    onScanning.Invoke(string.Empty, item);
                                }

                                // Cancel is checked after reporting and before counting, so the
                                // item being handled when the loop stops is neither counted nor
                                // added.
                                if (this.cancelled) {
                                    break;
                                }

                                processed++;
                                // The lookup is tried first with the leading prefix removed and
                                // then with the path as listed. Single quotes are doubled so the
                                // DataTable filter stays valid, e.g. x'y becomes x''y.
                                string relativePath = path;
                                if (path.StartsWith(WTJ.I(488))) {
                                    relativePath = path.Substring(1);
                                }

                                DataRow[] matches = new DataRow[0];
                                string filter = string.Empty;
                                try {
                                    filter = string.Format(WTJ.I(21319), relativePath.Replace("'", "''"));
                                    matches = records.Select(filter);
                                    if (matches == null || matches.Length == 0) {
                                        matches = records.Select(string.Format(WTJ.I(21319), path.Replace("'", "''")));
                                    }
                                } catch (Exception filterError) {
                                    VPK.I(AUJ.I(WTJ.I(21348), filterError.Message), UPK.I);
                                    filter = string.Empty;
                                    matches = new DataRow[0];
                                }

                                // A first-folder file counts as rubbish only when neither form of
                                // its path matches a row.
                                if (matches == null || matches.Length == 0) {
                                    this.rubbishFiles.Add(item);
                                    this.rubbishFiles.TotalFileSize = this.rubbishFiles.TotalFileSize + info.GAB;
                                    if (onFound != null) {
                                        onFound(this, item);
                                    }
                                }

                                offset = (int)(step * processed);
                                progress.OnSEProgress(baseProgress + offset);
                            }
                        }
                    }
                } catch (Exception recordsError) {
                    // A failure here ends only this pass; the later passes still run, with
                    // processed kept as it stood.
                    VPK.I(AUJ.I(WTJ.I(19163), recordsError.Message), UPK.I);
                }

                SQLiteConnection connection = null;
                try {
                    if (File.Exists(linksDatabase)) {
                        // Collects every non-null path from the links query; each candidate is
                        // later compared against these by a case-insensitive substring test.
                        List<string> linkedPaths = new List<string>();
                        // success is overwritten here. If this open fails and no later exception
                        // occurs, the scan ends with the error state and no candidate is marked.
                        success = JTJ.I(linksDatabase, out connection);
                        if (success) {
                            using (SQLiteCommand command = new SQLiteCommand(CTJ.Z, connection)) {
                                using (SQLiteDataReader reader = command.ExecuteReader()) {
                                    while (reader.Read()) {
                                        if (!reader.IsDBNull(0)) {
                                            string linkedPath = reader.GetString(0);
                                            linkedPaths.Add(linkedPath);
                                            try {
                                                string relativeLinked = string.Empty;
                                                if (linkedPath.StartsWith(WTJ.I(488))) {
                                                    relativeLinked = linkedPath.Substring(1);
                                                } else {
                                                    relativeLinked = linkedPath;
                                                }

                                                // When the prefix-stripped path has a dot, the part
                                                // before the last dot is also added if CUJ.I accepts
                                                // it, so a candidate can match a reference without
                                                // its extension. Example: d/f.db adds d/f. An error
                                                // while deriving this form is ignored, and the full
                                                // path stays in the list.
                                                int dotIndex = relativeLinked.LastIndexOf('.');
                                                if (dotIndex >= 0) {
                                                    string withoutExtension = relativeLinked.Substring(0, dotIndex);
                                                    if (CUJ.I(withoutExtension, linkedPath)) {
                                                        linkedPaths.Add(withoutExtension);
                                                    }
                                                }
                                            } catch {
                                            }
                                        }
                                    }

                                    reader.Dispose();
                                }

                                command.Dispose();
                            }
                        }

                        // The connection is closed before the candidates are checked, since only
                        // the collected paths are needed from here on.
                        JTJ.I(connection);
                        foreach (string candidate in success ? candidateFiles : new List<string>()) {
                            GYE candidateInfo = this.fileSystem.DB(candidate);
                            QTJ candidateItem = new QTJ();
                            candidateItem.I = candidateInfo.BE;
                            candidateItem.BB = RubbishFileType.Msg;
                            candidateItem.AB = candidate;
                            candidateItem.Z = candidateInfo.GAB;
                            if (onScanning != null) {
                                onScanning.Invoke(string.Empty, candidateItem);
                            }

                            if (this.cancelled) {
                                break;
                            }

                            processed++;
                            string relativeCandidate = candidate;
                            if (candidate.StartsWith(WTJ.I(488))) {
                                relativeCandidate = candidate.Substring(1);
                            }

                            // A candidate counts as rubbish only when none of the collected paths
                            // occurs in its prefix-stripped path; each one found is also logged.
                            bool referenced = this.IsReferenced(linkedPaths, relativeCandidate);
                            if (!referenced) {
                                this.rubbishFiles.Add(candidateItem);
                                this.rubbishFiles.TotalFileSize = this.rubbishFiles.TotalFileSize + candidateInfo.GAB;
                                if (onFound != null) {
                                    onFound(this, candidateItem);
                                }

                                VPK.I(candidateItem.AB, UPK.I);
                            }

                            offset = (int)(step * processed);
                            progress.OnSEProgress(baseProgress + offset);
                        }
                    }
                } catch (Exception linksError) {
                    // The connection is closed again on failure, since the close above may not
                    // have been reached.
                    VPK.I(AUJ.I(WTJ.I(21430), linksError.Message), UPK.I);
                    JTJ.I(connection);
                }

                // Every second-folder file is added without a database check, and this pass runs
                // even when the earlier passes failed.
                int position = 0;
                while (position < secondaryFiles.Length) {
                    string secondaryPath = secondaryFiles[position];
                    GYE secondaryInfo = this.fileSystem.DB(secondaryPath);
                    QTJ secondaryItem = new QTJ();
                    secondaryItem.I = secondaryInfo.BE;
                    secondaryItem.BB = RubbishFileType.Msg;
                    secondaryItem.AB = secondaryPath;
                    secondaryItem.Z = secondaryInfo.GAB;
                    if (onScanning != null) {
                        onScanning.Invoke(string.Empty, secondaryItem);
                    }

                    if (this.cancelled) {
                        break;
                    }

                    processed++;
                    this.rubbishFiles.Add(secondaryItem);
                    this.rubbishFiles.TotalFileSize = this.rubbishFiles.TotalFileSize + secondaryInfo.GAB;
                    if (onFound != null) {
                        onFound(this, secondaryItem);
                    }

                    offset = (int)(step * processed);
                    progress.OnSEProgress(baseProgress + offset);
                    position++;
                }

                // The work folder is removed only on this path; after an exception the copies
                // remain until the next scan clears them.
                if (Directory.Exists(this.workFolder)) {
                    Directory.Delete(this.workFolder, true);
                }

                progress.OnSEProgress(100);
            } catch (Exception scanError) {
                VPK.I(AUJ.I(WTJ.I(21481), scanError.Message), UPK.I);
                success = false;
            }

            // The final state is chosen after a one-second pause, so a cancel arriving during the
            // pause still yields the cancelled state, which takes precedence over an error.
            Thread.Sleep(1000);
            if (this.cancelled) {
                progress.SESyncResult = IHK.O;
                success = true;
            } else if (success) {
                progress.SESyncResult = IHK.B;
            } else {
                progress.SESyncResult = IHK.E;
            }

            return this.rubbishFiles;
        }

        /// <summary>
        /// Delete: removes each item's device file through the file system, then runs follow-up
        /// calls on the sixth folder. Returns true when at least one file was deleted. An empty
        /// list returns false with the error state, and a cancel leaves the result as it stood.
        /// </summary>
        public bool I(PTJ items, ISEProgress progress, NPC onDeleted, OPC onDeleting) {
            VPK.I(WTJ.I(21538), UPK.I);
            bool success = false;
            bool deleted = false;
            this.cancelled = false;
            // Uses the handle from the last scan when there is one.
            if (this.fileSystem == null) {
                this.fileSystem = this.device.I;
            }

            // cancelled was just reset, so this clears any stop left in ASJ.
            ASJ.I(this.fileSystem, this.cancelled);
            try {
                if (items.Count > 0) {
                    // Progress moves up from 30 in integer steps of 70 / count and is held below
                    // 100. Example: 3 items give step 23 and values 53, 76, 99; with more than 70
                    // items the step is 0, and progress stays at 30 until the final 100.
                    int step = 70 / items.Count;
                    int current = 30;
                    foreach (TPC entry in items) {
                        QTJ item = IVJ.I(entry);
                        if (onDeleting != null) {
                            onDeleting(string.Empty, item);
                        }

                        if (this.cancelled) {
                            break;
                        }

                        deleted = false;
                        // Items without a path are skipped and count as not deleted.
                        if (!string.IsNullOrEmpty(item.AB)) {
                            deleted = this.fileSystem.DB(item.AB);
                            if (deleted) {
                                success = true;
                            }
                        }

                        if (deleted && onDeleted != null) {
                            onDeleted(this, item);
                        }

                        if (current + step < 100) {
                            current += step;
                        }

                        progress.OnSEProgress(current);
                    }

                    // The follow-up calls run once the loop ends, including after a cancel; their
                    // errors are logged and do not change the result.
                    try {
                        this.fileSystem.EB(WTJ.I(21118));
                        VPK.I(WTJ.I(21613), UPK.I);
                        this.fileSystem.HB(WTJ.I(21118));
                        VPK.I(WTJ.I(21690), UPK.I);
                        // The extra call on a third path runs only when device.I.I.Major is below
                        // 8.
                        if (this.device.I.I.Major < 8) {
                            this.fileSystem.EB(WTJ.I(21767));
                            VPK.I(WTJ.I(21816), UPK.I);
                        }
                    } catch (Exception cleanupError) {
                        VPK.I(AUJ.I(WTJ.I(21915), cleanupError.Message), UPK.I);
                    }
                } else {
                    success = false;
                }

                progress.OnSEProgress(100);
            } catch (Exception deleteError) {
                VPK.I(AUJ.I(WTJ.I(22000), deleteError.Message), UPK.I);
                success = false;
            }

            if (this.cancelled) {
                progress.SESyncResult = IHK.O;
            } else if (success) {
                progress.SESyncResult = IHK.B;
            } else {
                progress.SESyncResult = IHK.E;
            }

            return success;
        }

        /// <summary>
        /// Opens the database with tick-based date storage, runs the query and returns its table,
        /// disposing the wrapper on return. Failures are logged with the full exception and
        /// rethrown to the caller's own catch.
        /// </summary>
        public static DataTable I(string databasePath, string query) {
            try {
                using (ZKK database = new ZKK(databasePath, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified)) {
                    return database.I(query);
                }
            } catch (Exception ex) {
                VPK.I(string.Format(WTJ.I(22065), ex.ToString()), UPK.I);
                throw;
            }
        }

        /// <summary>
        /// Case-insensitive substring test of the path against each reference, stopping at the
        /// first hit. Example: reference D/F matches x/d/f.jpg. An exception counts as referenced,
        /// which keeps the candidate off the rubbish list.
        /// </summary>
        private bool IsReferenced(List<string> references, string path) {
            bool referenced = false;
            try {
                foreach (string reference in references) {
                    if (path.ToLower().Contains(reference.ToLower())) {
                        referenced = true;
                        break;
                    }
                }
            } catch (Exception ex) {
                VPK.I(AUJ.I(WTJ.I(22132), ex.Message), UPK.I);
                referenced = true;
            }

            return referenced;
        }
    }
}
