// Runs one job of the library on a phone folder: dotnet run --project example -- <phone folder> <verb> [args]
using System;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;

static class Program
{
    /// <summary>
    /// Maps the argument after the verb to a junk type for scan and clean; a key not listed here,
    /// or one in another case, makes the indexer in Main throw KeyNotFoundException, so "scan logs"
    /// works but "scan Logs" does not.
    /// </summary>
    static readonly Dictionary<string, RubbishFileType> Junk = new Dictionary<string, RubbishFileType>
    {
        { "downloads", RubbishFileType.DownloadTemp }, { "logs", RubbishFileType.LogFile },
        { "photocache", RubbishFileType.PhotoVideo }, { "itunessync", RubbishFileType.ITunesSync },
        { "apps", RubbishFileType.AppRubbish },
    };

    /// <summary>
    /// Set once at the start of Main and read by every helper below, so no helper may run before
    /// Main builds it.
    /// </summary>
    static IiOSManagers managers;

    /// <summary>Runs a job and waits for its completion handler.</summary>
    static void Run(Func<SyncCompletedHandler, IAsyncTask> start)
    {
        // The event starts unset; the handler sets it from whichever thread ends the job, and the
        // Wait below holds the main thread until then.
        ManualResetEventSlim done = new ManualResetEventSlim();
        start((sender, e) =>
        {
            // The cast depends on the handler receiving the task itself as sender, which is where
            // ErrorCode is read from.
            IAsyncTask task = (IAsyncTask)sender;
            Console.WriteLine("result: " + e.Result + ", error code: " + task.ErrorCode);
            done.Set();
        });
        // Because Main blocks here, jobs run strictly one after another and each later step reads
        // finished results.
        done.Wait();
    }

    static void PrintJunk(RubbishFileType type)
    {
        IRubbishCleanManager clean = managers.CleanManager;
        // App junk is kept per app in AppJunkList instead of a rubbish list, so it is printed from
        // there and the method returns before GetRubbishList is reached.
        if (type == RubbishFileType.AppRubbish)
        {
            Console.WriteLine("apps with junk: " + clean.AppJunkList.Count + ", cleanable " + clean.AppJunkList.TotalCount + " files, " + clean.AppJunkList.TotalSize + " bytes");
            foreach (IAppRubbish app in clean.AppJunkList)
            {
                Console.WriteLine(app.Indentifier + ": cache " + app.CacheList.Count + "/" + app.CacheList.NormalSize + "B, cookies " + app.CookieList.Count + "/" + app.CookieList.NormalSize
                    + "B, temp " + app.TempList.Count + "/" + app.TempList.NormalSize + "B, cleanable " + app.NormalCount + " files " + app.NormalSize + "B");
            }
            return;
        }
        IRubbishFileList list = clean.GetRubbishList(type);
        Console.WriteLine(type + " (" + clean.GetLoadState(type) + "): " + list.TotalCounts + " files, " + list.TotalFileSize + " bytes");
        foreach (IRubbishFileInfo file in list)
        {
            Console.WriteLine("  " + file.FilePath + " " + file.FileSize);
        }
    }

    static void Scan(RubbishFileType type)
    {
        // Only the completion handler is passed, with the other handlers and the user state null;
        // PrintJunk runs only after Run returns.
        Run(done => managers.CleanManager.ScanRubbish(type, null, null, done, null));
        PrintJunk(type);
    }

    static IAppRubbish ScanApp(string identifier)
    {
        Scan(RubbishFileType.AppRubbish);
        return managers.CleanManager.AppJunkList.Find(identifier);
    }

    static List<IPhoto> ScanPhotos()
    {
        // The count must finish before ScanImage starts, since the two waits run in sequence on
        // this thread.
        CountPhotos();
        Run(done => managers.CompressManager.ScanImage(null, (size, photo) => Console.WriteLine("worth compressing: " + photo.Path + " " + size), done, null));
        // The found photos are copied into a new List so that callers can use List.Find on them.
        return new List<IPhoto>(managers.CompressManager.CompressingList);
    }

    /// <summary>Counts the camera-roll photos, which also readies the scan.</summary>
    static void CountPhotos()
    {
        ManualResetEventSlim counted = new ManualResetEventSlim();
        managers.CompressManager.BeforeScan((sender, e) => { Console.WriteLine("photos: " + e.Count + " (" + e.Result + ")"); counted.Set(); }, null);
        counted.Wait();
    }

    static void Main(string[] args)
    {
        // args[0] is the phone folder and args[1] the verb; fewer than two arguments throws
        // IndexOutOfRangeException, and exactly two leaves rest empty.
        managers = new IOSManagers(new IOSDevice(new AMDevice(args[0])));
        string verb = args[1];
        string[] rest = args[2..];
        switch (verb)
        {
            case "scan":
                Scan(Junk[rest[0]]);
                break;
            case "clean":
                Scan(Junk[rest[0]]);
                // Scanning comes before CleanUp for the same type, and each file passed to the
                // per-file handler is printed.
                Run(done => managers.CleanManager.CleanUp(Junk[rest[0]], null, (sender, file) => Console.WriteLine("removed " + file.FilePath), done, null));
                break;
            case "ignore":
            case "unignore":
                // rest[0] is the app identifier and rest[1] an AppRubbishType name parsed without
                // regard to case; an unknown name throws ArgumentException.
                IAppRubbish app = ScanApp(rest[0]);
                AppRubbishType kind = Enum.Parse<AppRubbishType>(rest[1], true);
                // Prints what Ignore or CancelIgnore returned, then reprints the app junk without
                // scanning again.
                Console.WriteLine(verb + ": " + (verb == "ignore" ? app.Ignore(kind) : app.CancelIgnore(kind)));
                PrintJunk(RubbishFileType.AppRubbish);
                break;
            case "photo-count":
                CountPhotos();
                break;
            case "photo-scan":
                ScanPhotos();
                break;
            case "photo-compress":
                List<IPhoto> photos = ScanPhotos();
                // rest[0] is the folder handed to CompressImage, and the photos are the ones the
                // preceding scan found worth compressing.
                Run(done => managers.CompressManager.CompressImage(photos, rest[0], (saved, photo) => Console.WriteLine("compressed " + photo.Path + ", saved " + saved), done, null));
                break;
            case "photo-preview":
                ManualResetEventSlim previewed = new ManualResetEventSlim();
                // The photo is picked by an exact, case-sensitive match of its path against
                // rest[0].
                managers.CompressManager.CompressSinglePhoto(ScanPhotos().Find(p => p.Path == rest[0]), (size, image) =>
                {
                    Console.WriteLine("preview of " + size + " bytes: " + (image == null ? "none" : image.Width + "x" + image.Height));
                    previewed.Set();
                });
                previewed.Wait();
                break;
            case "backup":
                Run(done => managers.ITunesManager.ItunesBackup(done, rest[0]));
                break;
            case "backup-watch":
                // The remaining arguments after rest[0] are passed on, and the handler answers 0
                // for each path it is told of.
                Run(done => managers.ITunesManager.ItunesBackup(done, rest[0], path => { Console.WriteLine("found " + path); return 0; }, rest[1..], null));
                break;
            case "backup-copy":
                // rest[1] must read true or false in any case, or bool.Parse throws
                // FormatException; the arguments after it are passed on as an array.
                Run(done => managers.ITunesManager.BackupAndCopyFiles(done, rest[0], bool.Parse(rest[1]), rest[2..], null));
                break;
            case "restore":
                // The second argument is optional, and an empty string is passed when it is
                // missing.
                Run(done => managers.ITunesManager.ItunesRestore(done, rest[0], rest.Length > 1 ? rest[1] : string.Empty));
                break;
            case "encryption":
                Console.WriteLine("phone encrypts backups: " + managers.ITunesManager.CheckEncryBeforeBackup(null, null));
                if (rest.Length > 0)
                {
                    Console.WriteLine("backup is encrypted: " + managers.ITunesManager.IsEncryAfterBackup(rest[0]));
                }
                break;
            case "backup-delete":
                Run(done => managers.ITunesManager.ItunesBackup(done, rest[0]));
                // After the backup into rest[0], the deletion is judged on the host by whether
                // that folder still exists.
                managers.ITunesManager.DeleteAllBackupFiles();
                Console.WriteLine("deleted: " + !System.IO.Directory.Exists(rest[0]));
                break;
            case "backup-folders":
                foreach (BackupType type in Enum.GetValues<BackupType>())
                {
                    Console.WriteLine(type + ": " + managers.ITunesManager.GetBackupFolder(type));
                }
                break;
            case "apps":
            case "uninstall":
                IAppUninstallManager apps = managers.AppUninstallManager;
                // Scoring is 0 and both per-app handlers are null; the counts and the list are
                // read only after the scan ends.
                Run(done => apps.ScanApps(0, null, null, done, null));
                Console.WriteLine("apps: " + apps.AppCount + ", not held back: " + apps.UnignoredAppList.Count);
                foreach (IAppItem item in apps.AppList)
                {
                    Console.WriteLine("  " + item.Indentifier + " \"" + item.DisplayName + "\" " + item.Version + " " + item.Path + " " + item.AppSize + "B");
                }
                if (verb == "uninstall")
                {
                    // Every remaining argument is matched as an identifier, so "uninstall a b"
                    // picks the listed apps a and b and ignores names not found.
                    List<IAppItem> chosen = apps.AppList.FindAll(a => Array.IndexOf(rest, a.Indentifier) >= 0);
                    Run(done => apps.UninstallApps(chosen, a => Console.WriteLine("uninstalling " + a.Indentifier), (sender, r) => Console.WriteLine(r.App.Indentifier + ": " + r.Result), done, null));
                }
                break;
        }
    }
}
