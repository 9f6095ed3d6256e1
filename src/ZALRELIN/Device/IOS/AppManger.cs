/*
 * Lists the phone's non-System apps from the installation proxy. It scans each app's container for
 * files under /Library/Caches, /Library/Cookies and /tmp, deletes the ones no ignore rule holds
 * back, and uninstalls apps. Ignore rules are reread on every call: first from a plist embedded in
 * the assembly (System), then from a per-device user plist (User). AddUserIgnore and DelUserIgnore
 * rewrite only the user plist. A scan builds an AppRubbishList of items, each with three file
 * lists whose totals DelAppRubbishes and the ignore methods later work from. The loops watch the
 * shared bCancel flag, which SetCancle sets and which GetApps, the scan and the delete reset when
 * they start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The phone's user apps: lists them, finds and deletes the cache, cookie and temp files in
    /// their containers under the ignore rules, and uninstalls them.
    /// </summary>
    class AppManger
    {
        /// <summary>
        /// Looked up as a manifest resource name in the assembly that defines AppManger, so it must
        /// match the resource's full manifest name.
        /// </summary>
        private const string SystemListName = "AppFileManRestrictedList.plist";
        private AMDevice device;
        /// <summary>
        /// Set by SetCancle; the loops check it between items, so the file or app being handled
        /// when it is set still finishes.
        /// </summary>
        private bool bCancel;
        /// <summary>
        /// Per-device user rule file, built from GetCleanDir and the device's UDID, e.g.
        /// &lt;temp&gt;/ZALRELIN_CLEAN/&lt;UDID&gt;/AppUserIgnore.plist.
        /// </summary>
        private string userIgnoreFile;

        public AppManger(AMDevice device)
        {
            this.device = device;
            this.bCancel = false;
            this.userIgnoreFile = Path.Combine(BackupAndRestore.GetCleanDir(), device.UDID, "AppUserIgnore.plist");
        }

        /// <summary>
        /// Also raises the static AFCFileServiceRubbishHelper.StopWrite, which every AppManger
        /// shares and which is cleared again only when a scan or delete starts. Always returns
        /// true.
        /// </summary>
        public bool SetCancle()
        {
            bCancel = true;
            AFCFileServiceRubbishHelper.StopWrite = true;
            return true;
        }

        #region 忽略规则
        /// <summary>
        /// The plist root must be an array of dictionaries with Identifier, IgnorePath and FileType
        /// keys. The casts throw on any other shape, and Enum.Parse throws when FileType is not an
        /// AFCFileType name. Every rule read gets the given type, since the files themselves do not
        /// store it.
        /// </summary>
        private static List<IgnoreApp> ReadIgnoreList(Stream plist, AppIgnoreType type)
        {
            List<IgnoreApp> rules = new List<IgnoreApp>();
            foreach (NSObject entry in (NSArray)PropertyListParser.Parse(plist))
            {
                NSDictionary dict = (NSDictionary)entry;
                IgnoreApp rule = new IgnoreApp();
                rule.Indentifier = dict["Identifier"].ToString();
                rule.IgnorePath = dict["IgnorePath"].ToString();
                rule.Filetype = (AFCFileType)Enum.Parse(typeof(AFCFileType), dict["FileType"].ToString());
                rule.Ignoretype = type;
                rules.Add(rule);
            }
            return rules;
        }

        /// <summary>
        /// The system list that ships with the library, then the user's choices.
        /// </summary>
        private List<IgnoreApp> GetIgnoreList()
        {
            List<IgnoreApp> rules;
            // System rules are read first, so they come before User rules in the returned list.
            using (Stream system = typeof(AppManger).Assembly.GetManifestResourceStream(SystemListName))
            {
                rules = ReadIgnoreList(system, AppIgnoreType.System);
            }
            // Without a user file, only System rules apply.
            if (File.Exists(userIgnoreFile))
            {
                using (Stream user = File.OpenRead(userIgnoreFile))
                {
                    rules.AddRange(ReadIgnoreList(user, AppIgnoreType.User));
                }
            }
            return rules;
        }

        /// <summary>
        /// Only User rules are written, so the System rules that GetIgnoreList mixes in never reach
        /// the user file; the whole file is replaced each time.
        /// </summary>
        private void SaveUserIgnoreList(List<IgnoreApp> rules)
        {
            NSArray array = new NSArray();
            foreach (IgnoreApp rule in rules)
            {
                if (rule.Ignoretype == AppIgnoreType.User)
                {
                    NSDictionary dict = new NSDictionary();
                    dict["Identifier"] = new NSString(rule.Indentifier);
                    dict["IgnorePath"] = new NSString(rule.IgnorePath);
                    dict["FileType"] = new NSString(rule.Filetype.ToString());
                    array.Add(dict);
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(userIgnoreFile));
            PropertyListParser.SaveAsXml(array, new FileInfo(userIgnoreFile));
        }

        /// <summary>
        /// The first rule of the app (or of every app) whose path holds the file; System wins.
        /// An empty path covers the whole app.
        /// </summary>
        private static AppIgnoreType GetIgnoreType(List<IgnoreApp> rules, string identifier, string path)
        {
            // Gives System if any System rule matches, else User if any User rule matches, else
            // None. A match keeps overwriting found until found is System, and the rule files only
            // produce those two types.
            AppIgnoreType found = AppIgnoreType.None;
            foreach (IgnoreApp rule in rules)
            {
                // The identifier must match exactly, or the rule must use "*". The path test
                // ignores case and appends "/" to both sides so whole segments match. Example:
                // rule "/Library/Caches" matches "/Library/Caches/a.db" but not
                // "/Library/CachesOld/x". An empty rule path becomes "/" and matches every path,
                // including the empty path used for the whole app.
                if ((rule.Indentifier == "*" || rule.Indentifier == identifier)
                    && (path + "/").StartsWith(rule.IgnorePath + "/", StringComparison.OrdinalIgnoreCase)
                    && found != AppIgnoreType.System)
                {
                    found = rule.Ignoretype;
                }
            }
            return found;
        }

        /// <summary>
        /// Container-relative folder for each kind, using the same prefixes GetAppFiles sorts by.
        /// Any other kind, such as Total, gives an empty path, which as a rule covers the whole
        /// app.
        /// </summary>
        private static string GetTypePath(AppRubbishType type)
        {
            switch (type)
            {
                case AppRubbishType.Cache:
                    return "/Library/Caches";
                case AppRubbishType.Cookie:
                    return "/Library/Cookies";
                case AppRubbishType.Temp:
                    return "/tmp";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Marks the app's files of that kind as ignored by the user, keeps the choice for the next
        /// scan, and takes them out of the list's totals.
        /// </summary>
        public bool AddUserIgnore(AppRubbishList appList, AppRubbishItem item, AppRubbishType type)
        {
            try
            {
                // The list totals shrink by the size and count that SetListIgnoreType reports,
                // before the rule is saved. If reading or saving the rules then throws, the totals
                // stay changed and false is returned.
                IgnoreChange change = item.SetListIgnoreType(type, AppIgnoreType.User);
                appList.TotalSize -= change.Size;
                appList.TotalCount -= change.Count;
                // Rules are reread so the saved file keeps the earlier user choices; adding the
                // same choice twice stores a duplicate rule.
                List<IgnoreApp> rules = GetIgnoreList();
                IgnoreApp rule = new IgnoreApp();
                rule.Indentifier = item.Indentifier;
                rule.IgnorePath = GetTypePath(type);
                // GetIgnoreType does not look at Filetype, so the rule applies by its path alone.
                rule.Filetype = AFCFileType.S_IFDIR;
                rule.Ignoretype = AppIgnoreType.User;
                rules.Add(rule);
                SaveUserIgnoreList(rules);
                return true;
            }
            catch (Exception e)
            {
                Loger.WriteLine("AddUserIgnore failed: " + e.Message, LogLevel.Errors);
                return false;
            }
        }

        /// <summary>
        /// Undoes AddUserIgnore; for Total every choice the user made for the app goes.
        /// </summary>
        public bool DelUserIgnore(AppRubbishList appList, AppRubbishItem item, AppRubbishType type)
        {
            try
            {
                // Adds back the size and count that SetListIgnoreType reports for the files now
                // unignored.
                IgnoreChange change = item.SetListIgnoreType(type, AppIgnoreType.None);
                appList.TotalSize += change.Size;
                appList.TotalCount += change.Count;
                List<IgnoreApp> rules = GetIgnoreList();
                // For Total, every User rule of the app goes, whatever its path. For other kinds,
                // only rules whose path equals that kind's folder exactly are removed. System
                // rules are never removed, so a path a System rule covers stays ignored at the
                // next scan.
                rules.RemoveAll(r => r.Ignoretype == AppIgnoreType.User && r.Indentifier == item.Indentifier
                    && (type == AppRubbishType.Total || r.IgnorePath == GetTypePath(type)));
                SaveUserIgnoreList(rules);
                return true;
            }
            catch (Exception e)
            {
                Loger.WriteLine("DelUserIgnore failed: " + e.Message, LogLevel.Errors);
                return false;
            }
        }
        #endregion

        #region 应用列表
        /// <summary>
        /// Reads key, falls back to other, and gives an empty string when neither is present.
        /// </summary>
        private static string GetString(NSDictionary dict, string key, string other)
        {
            if (dict.ContainsKey(key))
            {
                return dict[key].ToString();
            }
            return dict.ContainsKey(other) ? dict[other].ToString() : string.Empty;
        }

        /// <summary>
        /// The user apps, as the installation proxy gives them.
        /// </summary>
        private List<AppItemInfo> GetUserApps(List<IgnoreApp> rules)
        {
            List<AppItemInfo> apps = new List<AppItemInfo>();
            // Entries without an ApplicationType key are kept; only those marked System are
            // skipped.
            foreach (NSDictionary dict in device.BrowseApplications())
            {
                if (dict.ContainsKey("ApplicationType") && dict["ApplicationType"].ToString() == "System")
                {
                    continue;
                }
                AppItemInfo app = new AppItemInfo();
                app.Indentifier = dict["CFBundleIdentifier"].ToString();
                app.DisplayName = GetString(dict, "CFBundleDisplayName", "CFBundleName");
                app.Version = GetString(dict, "CFBundleShortVersionString", "CFBundleVersion");
                // Container is preferred over Path, with an empty string when neither exists.
                app.Path = GetString(dict, "Container", "Path");
                // Sizes stay at their default when the proxy omits them.
                if (dict.ContainsKey("StaticDiskUsage"))
                {
                    app.AppSize = ((NSNumber)dict["StaticDiskUsage"]).ToLong();
                }
                if (dict.ContainsKey("DynamicDiskUsage"))
                {
                    app.DataSize = ((NSNumber)dict["DynamicDiskUsage"]).ToLong();
                }
                app.Type = AppUser.User;
                // The empty path asks whether the whole app is ignored. Only rules for this
                // identifier or "*" with an empty IgnorePath match it, because "/" starts with no
                // longer rule path plus "/".
                app.Ignortype = GetIgnoreType(rules, app.Indentifier, string.Empty);
                apps.Add(app);
            }
            return apps;
        }

        /// <summary>
        /// Lists the user apps; noIgnoreList gets those no rule holds back. clearArea hears of
        /// every app, filter of each one held back.
        /// </summary>
        public List<AppItemInfo> GetApps(ref int count, ref List<AppItemInfo> noIgnoreList, int scoring, AppItemChangedHandler clearArea, AppItemChangedHandler filter, ISEProgress progress)
        {
            // GetUserApps finishes listing before this loop, so a cancel only cuts short the
            // callbacks and the returned list; count then matches the shortened list.
            bCancel = false;
            List<AppItemInfo> apps = new List<AppItemInfo>();
            // The caller's list is emptied and refilled, so it must not be null.
            noIgnoreList.Clear();
            foreach (AppItemInfo app in GetUserApps(GetIgnoreList()))
            {
                if (bCancel)
                {
                    break;
                }
                apps.Add(app);
                if (clearArea != null)
                {
                    clearArea(app);
                }
                if (app.Ignortype == AppIgnoreType.None)
                {
                    noIgnoreList.Add(app);
                }
                else if (filter != null)
                {
                    filter(app);
                }
            }
            count = apps.Count;
            return apps;
        }

        /// <summary>
        /// Uninstalls the apps; false when any of them could not be removed.
        /// </summary>
        public bool RemoveApps(AppItemInfo[] apps, ISEProgress progress)
        {
            bool bOk = true;
            // A failed uninstall is logged and the loop goes on, so one app does not stop the
            // rest; bCancel stops it before the next app.
            foreach (AppItemInfo app in apps)
            {
                if (bCancel)
                {
                    break;
                }
                if (!device.UninstallApplication(app.Indentifier))
                {
                    Loger.WriteLine("RemoveApps failed: " + app.Indentifier, LogLevel.Errors);
                    bOk = false;
                }
            }
            return bOk;
        }
        #endregion

        #region 应用垃圾
        /// <summary>
        /// Every file of the app's container, sorted by where it lies.
        /// </summary>
        private List<AppFile> GetAppFiles(AFCFileService container)
        {
            List<AppFile> files = new List<AppFile>();
            // Files are sorted by container-relative prefix with a trailing slash, so the folder
            // itself or a sibling such as "/tmpx" stays AppNeed, which the scan drops. Every entry
            // is recorded as a regular file.
            foreach (string path in AFCFileServiceRubbishHelper.GetDirectoriesAllFiles(container, "/", null, null, null))
            {
                CleanType type = CleanType.AppNeed;
                if (path.StartsWith("/Library/Caches/"))
                {
                    type = CleanType.AppCache;
                }
                else if (path.StartsWith("/Library/Cookies/"))
                {
                    type = CleanType.AppCookie;
                }
                else if (path.StartsWith("/tmp/"))
                {
                    type = CleanType.AppTmp;
                }
                files.Add(new AppFile(path, AFCFileType.S_IFREG, type));
            }
            return files;
        }

        public AppRubbishList StartScanAppRubbish(ISEProgress progress, CleanContentChangedHandler contentChanged, CleaningItemChangedHandler cleaningChanged)
        {
            // Both cancel flags are cleared here, so a SetCancle made before the scan starts has
            // no effect.
            bCancel = false;
            AFCFileServiceRubbishHelper.StopWrite = false;
            AppRubbishList appList = new AppRubbishList();
            bool bSuccess = true;
            try
            {
                List<IgnoreApp> rules = GetIgnoreList();
                List<AppItemInfo> apps = GetUserApps(rules);
                // Progress reaches 10 after listing; each app then adds its share of the remaining
                // 90.
                progress.OnSEProgress(10);
                for (int i = 0; i < apps.Count && !bCancel; i++)
                {
                    AppItemInfo app = apps[i];
                    AFCFileService container = device.GetAppContainer(app.Indentifier);
                    // Apps whose container cannot be opened are skipped without an item.
                    if (container == null)
                    {
                        continue;
                    }
                    AppRubbishItem item = new AppRubbishItem(appList, device);
                    item.Indentifier = app.Indentifier;
                    item.DisplayName = app.DisplayName;
                    item.Version = app.Version;
                    item.Path = app.Path;
                    item.AppSize = app.AppSize;
                    item.DataSize = app.DataSize;
                    item.Ignortype = app.Ignortype;
                    RubbishFileList cacheList = new RubbishFileList();
                    RubbishFileList cookieList = new RubbishFileList();
                    RubbishFileList tempList = new RubbishFileList();
                    // Each list's IgnoreType tells whether its whole folder is ignored. Files get
                    // their own type below, so a rule on a deeper path ignores just part of a
                    // list.
                    cacheList.IgnoreType = GetIgnoreType(rules, app.Indentifier, GetTypePath(AppRubbishType.Cache));
                    cookieList.IgnoreType = GetIgnoreType(rules, app.Indentifier, GetTypePath(AppRubbishType.Cookie));
                    tempList.IgnoreType = GetIgnoreType(rules, app.Indentifier, GetTypePath(AppRubbishType.Temp));
                    foreach (AppFile file in GetAppFiles(container))
                    {
                        if (bCancel)
                        {
                            break;
                        }
                        RubbishFileList list = file.Cleantype == CleanType.AppCache ? cacheList
                            : file.Cleantype == CleanType.AppCookie ? cookieList
                            : file.Cleantype == CleanType.AppTmp ? tempList : null;
                        if (list == null)
                        {
                            continue;
                        }
                        RubbishFileInfo info = new RubbishFileInfo();
                        info.FileName = IOSUtils.GetiOSFileName(file.Filename);
                        info.FilePath = file.Filename;
                        // One device query per file to get its size.
                        info.FileSize = container.GetFileInfo(file.Filename).Length;
                        info.FileType = RubbishFileType.AppRubbish;
                        info.IgnoreType = GetIgnoreType(rules, app.Indentifier, file.Filename);
                        list.Add(info);
                        // TotalFileSize and TotalCounts cover every sorted file, while the Normal
                        // fields cover only unignored files. contentChanged fires only for
                        // unignored files, cleaningChanged for all of them.
                        list.TotalFileSize += info.FileSize;
                        list.TotalCounts += 1;
                        if (info.IgnoreType == AppIgnoreType.None)
                        {
                            list.NormalSize += info.FileSize;
                            list.NormalCount += 1;
                            if (contentChanged != null)
                            {
                                contentChanged(this, info);
                            }
                        }
                        if (cleaningChanged != null)
                        {
                            cleaningChanged(app.DisplayName, info);
                        }
                    }
                    item.SetCacheList(cacheList);
                    item.SetCookieList(cookieList);
                    item.SetTmpList(tempList);
                    // Apps with no file in any of the three folders are left out. The list totals
                    // add only the item's NormalSize and NormalCount, so ignored files are not
                    // counted.
                    if (item.TotalCount > 0)
                    {
                        appList.Add(item);
                        appList.TotalSize += item.NormalSize;
                        appList.TotalCount += item.NormalCount;
                    }
                    // Integer progress: with 4 apps, after the second it is 10 + 90 * 2 / 4 = 55,
                    // and the last app gives 100. apps.Count is at least 1 inside the loop, so the
                    // division is defined.
                    progress.OnSEProgress(10 + 90 * (i + 1) / apps.Count);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("StartScanAppRubbish failed: " + e.Message, LogLevel.Errors);
                bSuccess = false;
            }
            progress.OnSEProgress(100);
            // A cancel is reported as UserStop even when an error also happened.
            progress.SESyncResult = bCancel ? SyncResult.UserStop : bSuccess ? SyncResult.Success : SyncResult.Error;
            return appList;
        }

        /// <summary>
        /// Deletes every listed file that no rule ignores. True when all of them went, or on cancel.
        /// </summary>
        public bool DelAppRubbishes(AppRubbishList appList, ISEProgress progress, CleanContentChangedHandler contentChanged, CleaningItemChangedHandler cleaningChanged)
        {
            bCancel = false;
            // Clears both flags, as the scan does, so an earlier SetCancle does not carry over.
            AFCFileServiceRubbishHelper.StopWrite = false;
            bool bOk = true;
            try
            {
                int done = 0;
                foreach (AppRubbishItem item in appList)
                {
                    // The container is opened once per app. When it is null, every unignored file
                    // of that app counts as a failure, though cleaningChanged still fires for it.
                    AFCFileService container = device.GetAppContainer(item.Indentifier);
                    foreach (IRubbishFileList list in new IRubbishFileList[] { item.CacheList, item.CookieList, item.TempList })
                    {
                        foreach (IRubbishFileInfo info in list)
                        {
                            // Only each file's own IgnoreType is checked. After a cancel the loops
                            // still run to the end but skip every file, and progress is still
                            // reported per item.
                            if (bCancel || info.IgnoreType != AppIgnoreType.None)
                            {
                                continue;
                            }
                            if (cleaningChanged != null)
                            {
                                cleaningChanged(item.DisplayName, info);
                            }
                            if (container != null && container.DeleteFile(info.FilePath))
                            {
                                if (contentChanged != null)
                                {
                                    contentChanged(this, info);
                                }
                            }
                            else
                            {
                                bOk = false;
                            }
                        }
                    }
                    // Prefix increment: with 3 items, progress goes 33, 66, 100. An empty list
                    // never reaches this division.
                    progress.OnSEProgress(100 * ++done / appList.Count);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine("DelAppRubbishes failed: " + e.Message, LogLevel.Errors);
                bOk = false;
            }
            progress.OnSEProgress(100);
            progress.SESyncResult = bCancel ? SyncResult.UserStop : bOk ? SyncResult.Success : SyncResult.Error;
            // A cancel returns true even if some deletions failed before it.
            return bCancel || bOk;
        }
        #endregion
    }
}
