using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Data.SQLite;
using ZALRELIN;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Uninstalls a list of apps one at a time, raising per-file start and result callbacks and
    /// reporting progress from 0 to 100.
    /// </summary>
    internal class UninstallAppTask : SEAsyncTask
{
    private IOSAppUninstallManager oDeleteOperation;
    private List<IAppItem> poDelFileList;
    private AppItemChangedHandler poDelProgress;
    private AppUninstallResultHandler poSearchResult;
    private bool pbDone;
    public UninstallAppTask(IOSAppUninstallManager oDeleteOperation, List<IAppItem> poDelFileList, AppItemChangedHandler poDelProgress, AppUninstallResultHandler poSearchResult, ZALRELIN.Device.SyncCompletedHandler OnSyncCompleted, object syncCookie)
			: base(OnSyncCompleted, syncCookie)
		{
			this.oDeleteOperation = oDeleteOperation;
            this.poDelFileList = poDelFileList;
            this.poDelProgress = poDelProgress;
            this.poSearchResult = poSearchResult;
	}

		protected override bool OnWork(object sender)
		{
  


        try
        {

            // A null or empty list fails at once and still signals completion.
            if (poDelFileList == null || poDelFileList.Count == 0)
            {
                base.SyncResult = SyncResult.Failed;
                base.FireCompleted(base.SyncResult == SyncResult.Completed);
                return false;
            }

            Trace.WriteLine(String.Format("DelFileCount: <{0}>", poDelFileList.Count));

            int iProgress = 0;

            base.SyncResult = SyncResult.Completed;
            foreach (IAppItem oCurFile in poDelFileList)
            {
                AppItemInfo oFile = (AppItemInfo)oCurFile;
                // Cancellation is checked before each file, so the file already in progress
                // finishes first.
                if (pbDone)
                {
                    base.SyncResult = SyncResult.Canceled;
                    break;
                }
                
                RaiseStartCallback(oFile);
                DoProgressCallback(ref iProgress);

                Trace.WriteLine("DelFileNum: [" + iProgress.ToString() + "] DelFileName: [" + oFile.DisplayName);

                bool bDel = oDeleteOperation.j.RemoveApps(new AppItemInfo[] { oFile }, null);

                Trace.WriteLine("Server Respond Delete file this try:" + (bDel ? "Success" : "Failed"));
                // Pauses between deletions. This delay sets the pace of the whole run.
                System.Threading.Thread.Sleep(2500);
                RaiseFinishedCallback(oFile, bDel);
                DoProgressCallback(ref iProgress);
            }

            Trace.WriteLine("Delete All Files Finished.");
        }
        catch (Exception ex)
        {
            Trace.WriteLine("DeleteFle Exception:" + ex.Message);
            base.SyncResult = SyncResult.Failed;
        }

        // Progress is forced to 100 and completion is signalled even after cancellation or an
        // exception.
        base.OnProgress(100);
        base.FireCompleted(base.SyncResult == SyncResult.Completed);

        return base.SyncResult == SyncResult.Completed;
    }
    
    /// <summary>
    /// Each file ticks twice, once at start and once at finish. With 4 files, every tick adds 12
    /// and the eighth tick reaches 100.
    /// </summary>
    private void DoProgressCallback(ref int iProgress)
    {
        iProgress++;
        base.OnProgress(iProgress * 100 / (poDelFileList.Count * 2));
    }


    /// <summary>
    /// Only sets the flag. The running loop stops at the next file.
    /// </summary>
    public override void Cancel()
    {
        pbDone = true;
        base.Cancel();
    }

    private void RaiseStartCallback(AppItemInfo oItem)
    {
        try
        {
            if (poDelProgress != null)
            {
                poDelProgress((IAppItem)oItem);
            }
        }
        catch (System.Exception ex)
        {
            Trace.WriteLine("UninstallAppTask RaiseFinishedCallback Exception:" + ex.Message);
        }

    }

    private void RaiseFinishedCallback(AppItemInfo oItem, bool bhit)
    {
        try
        {
            if (poSearchResult != null)
            {
                System.Object swho = this;
                AppUninstallResult oDelFileResult = new AppUninstallResult((IAppItem)oItem, bhit ? SyncResult.Completed : SyncResult.Failed);
                poSearchResult(swho, oDelFileResult);
            }
        }
        catch (System.Exception ex)
        {
            Trace.WriteLine("UninstallAppTask RaiseFinishedCallback Exception:" + ex.Message);
        }
    }
}
}
