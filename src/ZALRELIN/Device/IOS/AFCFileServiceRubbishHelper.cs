/*
 * Walks phone folders through an AFCFileService, building on GetEntries, which reads one folder's
 * names and keeps those of a given type. GetRubbishFiles and GetDirectoriesAllFiles recurse over
 * it to gather junk items with running totals, or a flat array of paths filtered by extension and
 * by excluded folders. DeleteEmptyDirectory uses that flat listing to decide which folders to
 * remove. ExportFileToPC and the two ImportFileToDev overloads copy one file between phone and
 * host. Errors go to Loger and become an empty list or false, except in GetDirectoriesAllFiles and
 * DeleteEmptyDirectory, which let them through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Lists, copies and deletes files over an AFC service for the cleaners. StopWrite is one
    /// process-wide flag: setting it stops every listing and copy, whatever the service.
    /// </summary>
    static class AFCFileServiceRubbishHelper
    {
        /// <summary>
        /// Only SetStopWriteFile assigns it and nothing here resets it, so a stop lasts until it is
        /// set false again.
        /// </summary>
        public static bool StopWrite = false;

        public static void SetStopWriteFile(AFCFileService fs, bool stop)
        {
            StopWrite = stop;
        }

        /// <summary>
        /// Full device paths of the entries of one type in a folder.
        /// </summary>
        private static List<string> GetEntries(AFCFileService fs, string dir, AFCFileType type)
        {
            // Each name costs one GetFileInfo call; entries whose info is null or of another type
            // are dropped, and a stop returns only the entries read before it.
            List<string> entries = new List<string>();
            foreach (string name in fs.ReadDirectory(dir))
            {
                if (StopWrite)
                {
                    break;
                }
                string path = UnixPath.Combine(dir, name);
                AFCFileInfo info = fs.GetFileInfo(path);
                if (info != null && info.Type == type)
                {
                    entries.Add(path);
                }
            }
            return entries;
        }

        /// <summary>
        /// Every file below dir, subfolders first, as junk of the given type; names containing
        /// ignoreName (any case) are left out. Both handlers hear of each file.
        /// </summary>
        public static RubbishFileList GetRubbishFiles(AFCFileService fs, string dir, RubbishFileType type, CleanContentChangedHandler onRubbishFile, CleaningItemChangedHandler showChange, string ignoreName)
        {
            RubbishFileList list = new RubbishFileList();
            try
            {
                // Subfolders are walked before this folder's files, so deeper files come first in
                // the list, and each sublist's totals are added to this list's.
                foreach (string sub in GetEntries(fs, dir, AFCFileType.S_IFDIR))
                {
                    // A subfolder that throws returns an empty list from its own catch, so its
                    // siblings are still walked.
                    RubbishFileList sublist = GetRubbishFiles(fs, sub, type, onRubbishFile, showChange, ignoreName);
                    list.AddRange(sublist);
                    list.TotalFileSize += sublist.TotalFileSize;
                    list.TotalCounts += sublist.TotalCounts;
                }
                foreach (string file in GetEntries(fs, dir, AFCFileType.S_IFREG))
                {
                    if (StopWrite)
                    {
                        break;
                    }
                    string name = IOSUtils.GetiOSFileName(file);
                    // The test is a case-insensitive substring match on the file name: ignoreName
                    // "thumb" skips "IMG_Thumb.jpg", which is then neither counted nor reported.
                    if (!string.IsNullOrEmpty(ignoreName) && name.ToLower().Contains(ignoreName.ToLower()))
                    {
                        continue;
                    }
                    RubbishFileInfo item = new RubbishFileInfo();
                    item.FileName = name;
                    item.FilePath = file;
                    item.FileSize = fs.GetFileInfo(file).Length;
                    item.FileType = type;
                    list.Add(item);
                    list.TotalFileSize += item.FileSize;
                    list.TotalCounts += 1;
                    if (onRubbishFile != null)
                    {
                        // onRubbishFile receives the service as sender, and showChange an empty
                        // string.
                        onRubbishFile(fs, item);
                    }
                    if (showChange != null)
                    {
                        showChange(string.Empty, item);
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("GetRubbishFiles " + dir + " failed: " + e.Message, LogLevel.Errors);
                // Clear drops the items gathered so far for this folder and its subfolders, so the
                // caller adds none of them.
                list.Clear();
            }
            return list;
        }

        /// <summary>
        /// Every file below sourceDir. Subfolders whose path contains an exclude name (any case)
        /// are skipped; with extensions, only files of those extensions are kept.
        /// </summary>
        public static string[] GetDirectoriesAllFiles(AFCFileService fs, string sourceDir, string[] excludeDirs, string[] extensions, CleaningItemChangedHandler showChange)
        {
            List<string> files = new List<string>();
            // This folder's matching files are listed before those of its subfolders.
            foreach (string file in GetEntries(fs, sourceDir, AFCFileType.S_IFREG))
            {
                string ext = Path.GetExtension(file).ToLower();
                // Path.GetExtension keeps the dot, so extensions must be written with it: {".jpg"}
                // matches "a.JPG", and a file with no extension is kept only when extensions is
                // null.
                if (extensions == null || (ext.Length > 0 && Array.Exists(extensions, e => e.ToLower() == ext)))
                {
                    files.Add(file);
                    if (showChange != null)
                    {
                        RubbishFileInfo item = new RubbishFileInfo();
                        item.FileName = IOSUtils.GetiOSFileName(file);
                        item.FilePath = file;
                        showChange(string.Empty, item);
                    }
                }
            }
            foreach (string dir in GetEntries(fs, sourceDir, AFCFileType.S_IFDIR))
            {
                // The test is a case-insensitive substring match on the subfolder's full path, so
                // "cache" skips "/Library/Caches"; when sourceDir itself contains the name, all
                // its subfolders are skipped.
                if (excludeDirs != null && Array.Exists(excludeDirs, x => dir.ToLower().Contains(x.ToLower())))
                {
                    continue;
                }
                files.AddRange(GetDirectoriesAllFiles(fs, dir, excludeDirs, extensions, showChange));
            }
            return files.ToArray();
        }

        public static bool ExportFileToPC(AFCFileService fs, string devicePath, string localPath)
        {
            if (StopWrite)
            {
                return false;
            }
            try
            {
                AFCFileInfo info = fs.GetFileInfo(devicePath);
                // A missing entry or a folder returns false before any host file is created.
                if (info == null || info.Type != AFCFileType.S_IFREG)
                {
                    return false;
                }
                // FileMode.Create replaces an existing host file of the same name.
                using (Stream source = fs.Open(devicePath, AFCFileMode.Read))
                using (FileStream target = new FileStream(localPath, FileMode.Create))
                {
                    source.CopyTo(target);
                }
                return true;
            }
            catch (Exception e)
            {
                Loger.WriteLine("ExportFileToPC " + devicePath + " failed: " + e.Message, LogLevel.Errors);
                return false;
            }
        }

        public static bool ImportFileToDev(AFCFileService fs, string localPath, string devicePath)
        {
            try
            {
                // The whole file is read into memory; a missing host file gives false, and an
                // empty one gives true because the overload below writes nothing for it.
                return File.Exists(localPath) && ImportFileToDev(fs, File.ReadAllBytes(localPath), devicePath);
            }
            catch (Exception e)
            {
                Loger.WriteLine("ImportFileToDev " + localPath + " failed: " + e.Message, LogLevel.Errors);
                return false;
            }
        }

        /// <summary>
        /// Writes data over the device file; empty data writes nothing and counts as done.
        /// </summary>
        public static bool ImportFileToDev(AFCFileService fs, byte[] data, string devicePath)
        {
            if (data == null || data.Length <= 0)
            {
                return true;
            }
            try
            {
                using (Stream target = fs.Open(devicePath, AFCFileMode.Write))
                {
                    target.Write(data, 0, data.Length);
                }
                return true;
            }
            catch (Exception e)
            {
                Loger.WriteLine("ImportFileToDev " + devicePath + " failed: " + e.Message, LogLevel.Errors);
                return false;
            }
        }

        /// <summary>
        /// Deletes the folders below dir, dir included, that hold no file; a folder named in
        /// keep (full path, any case) stays.
        /// </summary>
        public static bool DeleteEmptyDirectory(AFCFileService fs, string dir, string[] keep)
        {
            // Each level lists its whole subtree again to look for any file. A folder with no file
            // anywhere below it is deleted in one call unless kept, with keep compared on the full
            // path, ignoring case.
            if (GetDirectoriesAllFiles(fs, dir, null, null, null).Length <= 0)
            {
                if (keep == null || !Array.Exists(keep, k => k.ToLower() == dir.ToLower()))
                {
                    fs.DeleteDirectory(dir);
                }
                return true;
            }
            // A folder holding files somewhere below stays, and only its subfolders are tried:
            // with /A/B empty and /A/C/f, B is deleted while A and C remain. Every path that
            // doesn't throw returns true.
            foreach (string sub in GetEntries(fs, dir, AFCFileType.S_IFDIR))
            {
                DeleteEmptyDirectory(fs, sub, keep);
            }
            return true;
        }
    }
}
