namespace ZALRELIN.Device
{
    /// <summary>
    /// How a task ended; the program spells each value in several ways.
    /// </summary>
    public enum SyncResult
    {
        None = 0,
        Success = 1,
        SYNC_SUCCESS = Success,
        Succeeded = Success,
        Completed = Success,
        Error = 2,
        SYNC_FAIL = Error,
        Failed = Error,
        UserStop = 3,
        SYNC_CANCEL = UserStop,
        Canceled = UserStop
    }

    public enum SyncState
    {
        None,
        SYNC_STATE_LOADING,
        SYNC_STATE_LOADED,
        SYNC_STATE_ERROR
    }

    /// <summary>
    /// Junk categories (each under two names) and the tags the cleaners write on their items.
    /// </summary>
    public enum RubbishFileType
    {
        None = 0,
        LogFile = 1,
        IOS_LOG_FILE = LogFile,
        PhotoVideo = 2,
        PHOTO_VEDIO_CACHE = PhotoVideo,
        ITunesRadio = 3,
        ITunesSync = 4,
        ITUNES_SYNC_FILE = ITunesSync,
        AppRubbish = 5,
        APP_JUNK = AppRubbish,
        DownloadTemp = 6,
        DOWNLOAD_TEMP = DownloadTemp,
        IncompleteDownloads = 7,
        iPhotoVideoCache = 8,
        iPhoneReport = 9
    }

    public enum AppIgnoreType
    {
        None = 0,
        AppIgnoreNone = None,
        User,
        System
    }

    public enum AppRubbishType
    {
        Total,
        Cookie,
        Cache,
        Temp
    }
}
