/*
 * Declares the contract between a junk cleaner and its host: the callbacks a scan or clean raises
 * per item, the shape of a junk file and of a list of them, and an app's junk split into cache,
 * cookie and temp lists. It also declares a manager that scans and cleans by RubbishFileType. No
 * behaviour is defined here, and every total and count is a settable property, so whatever fills a
 * list keeps them current.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A file is being looked at or cleaned; owner is the app or area it belongs to.
    /// </summary>
    public delegate void CleaningItemChangedHandler(string owner, IRubbishFileInfo item);

    /// <summary>
    /// A file was found as junk, or was removed.
    /// </summary>
    public delegate void CleanContentChangedHandler(object sender, IRubbishFileInfo item);

    /// <summary>
    /// The host's phone.
    /// </summary>
    public interface IMobileDevice
    {
    }

    public interface IRubbishFileInfo
    {
        string FileName { get; set; }
        long FileSize { get; set; }
        string FilePath { get; set; }
        RubbishFileType FileType { get; set; }
        AppIgnoreType IgnoreType { get; set; }
    }

    /// <summary>
    /// Find looks an entry up by its FilePath; the totals beside the list items are not kept in
    /// step with the items by this interface.
    /// </summary>
    public interface IRubbishFileList : IList<IRubbishFileInfo>
    {
        long TotalFileSize { get; set; }
        int TotalCounts { get; set; }
        int NormalCount { get; set; }
        long NormalSize { get; set; }
        AppIgnoreType IgnoreType { get; set; }
        IRubbishFileInfo Find(string filePath);
    }

    public interface IAppItem
    {
        string DisplayName { get; set; }
        string Indentifier { get; set; }
        string Path { get; set; }
        Bitmap Icon { get; set; }
        DateTime LastUseTime { get; set; }
        long AppSize { get; set; }
        string Version { get; set; }
        string InstallTime { get; set; }
    }

    /// <summary>
    /// Ignore and CancelIgnore act on one AppRubbishType list. SetListIgnoreType sets an
    /// AppIgnoreType on one list and returns an IgnoreChange from the IOS namespace.
    /// </summary>
    public interface IAppRubbish : IAppItem
    {
        long TotalSize { get; set; }
        int TotalCount { get; set; }
        long NormalSize { get; set; }
        int NormalCount { get; set; }
        IRubbishFileList CacheList { get; }
        IRubbishFileList CookieList { get; }
        IRubbishFileList TempList { get; }
        ZALRELIN.Device.IOS.IgnoreChange SetListIgnoreType(AppRubbishType type, AppIgnoreType ignoretype);
        bool Ignore(AppRubbishType type);
        bool CancelIgnore(AppRubbishType type);
    }

    /// <summary>
    /// Find looks an app up by its Indentifier; TotalCount is a long here, unlike the int counts of
    /// a single app.
    /// </summary>
    public interface IAppRubbishList : IList<IAppRubbish>
    {
        long TotalSize { get; set; }
        long TotalCount { get; set; }
        IAppRubbish Find(string indentifier);
    }

    public interface IRubbishCleanManager
    {
        /// <summary>
        /// ScanRubbish and CleanUp both run as tasks, report each item through the two change
        /// handlers and finish through complete, with userState travelling along.
        /// </summary>
        IAsyncTask ScanRubbish(RubbishFileType rubbishType, CleaningItemChangedHandler cleaningChanged, CleanContentChangedHandler contentChanged, SyncCompletedHandler complete, object userState);
        IAsyncTask CleanUp(RubbishFileType rubbishType, CleaningItemChangedHandler cleaningChanged, CleanContentChangedHandler contentChanged, SyncCompletedHandler complete, object userState);
        /// <summary>
        /// Load state and file list are both asked for per RubbishFileType.
        /// </summary>
        SyncState GetLoadState(RubbishFileType type);
        IRubbishFileList GetRubbishList(RubbishFileType type);
        IAppRubbishList AppJunkList { get; }
    }
}
