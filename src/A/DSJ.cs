using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Data.SQLite;
using ZALRELIN;

namespace A
{
    /// <summary>
    /// Deletes a list of files one at a time, raising per-file start and result callbacks and
    /// reporting progress from 0 to 100.
    /// </summary>
    internal class DSJ : HTJ
{
    private BSJ oDeleteOperation;
    private List<BPC> poDelFileList;
    private DPC poDelProgress;
    private EPC poSearchResult;
    private bool pbDone;
    public DSJ(BSJ oDeleteOperation, List<BPC> poDelFileList, DPC poDelProgress, EPC poSearchResult, ZALRELIN.Device.SyncCompletedHandler OnSyncCompleted, object syncCookie)
			: base(OnSyncCompleted, syncCookie)
		{
			this.oDeleteOperation = oDeleteOperation;
            this.poDelFileList = poDelFileList;
            this.poDelProgress = poDelProgress;
            this.poSearchResult = poSearchResult;
	}

		protected override bool I(object sender)
		{
  


        try
        {

            // A null or empty list fails at once and still signals completion.
            if (poDelFileList == null || poDelFileList.Count == 0)
            {
                base.SC = IHK.FAILED;
                base.ZE(base.SC == IHK.DONE);
                return false;
            }

            Trace.WriteLine(String.Format("DelFileCount: <{0}>", poDelFileList.Count));

            int iProgress = 0;

            base.SC = IHK.DONE;
            foreach (BPC oCurFile in poDelFileList)
            {
                OSJ oFile = OUJ.I(oCurFile);
                // Cancellation is checked before each file, so the file already in progress
                // finishes first.
                if (pbDone)
                {
                    base.SC = IHK.CANCEL;
                    break;
                }
                
                RaiseStartCallback(oFile);
                DoProgressCallback(ref iProgress);

                Trace.WriteLine("DelFileNum: [" + iProgress.ToString() + "] DelFileName: [" + oFile.DisplayName);

                bool bDel = oDeleteOperation.j.I(new OSJ[] { oFile }, QUJ.I);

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
            base.SC = IHK.FAILED;
        }

        // Progress is forced to 100 and completion is signalled even after cancellation or an
        // exception.
        base.JC(100);
        base.ZE(base.SC == IHK.DONE);

        return base.SC == IHK.DONE;
    }
    
    /// <summary>
    /// Each file ticks twice, once at start and once at finish. With 4 files, every tick adds 12
    /// and the eighth tick reaches 100.
    /// </summary>
    private void DoProgressCallback(ref int iProgress)
    {
        iProgress++;
        base.JC(iProgress * 100 / (poDelFileList.Count * 2));
    }


    /// <summary>
    /// Only sets the flag. The running loop stops at the next file.
    /// </summary>
    public override void AB()
    {
        pbDone = true;
        base.AB();
    }

    private void RaiseStartCallback(OSJ oItem)
    {
        try
        {
            if (poDelProgress != null)
            {
                poDelProgress((BPC)oItem);
            }
        }
        catch (System.Exception ex)
        {
            Trace.WriteLine("DSJ RaiseFinishedCallback Exception:" + ex.Message);
        }

    }

    private void RaiseFinishedCallback(OSJ oItem, bool bhit)
    {
        try
        {
            if (poSearchResult != null)
            {
                System.Object swho = this;
                FPC oDelFileResult = new FPC((BPC)oItem, bhit ? IHK.DONE : IHK.FAILED);
                poSearchResult(swho, oDelFileResult);
            }
        }
        catch (System.Exception ex)
        {
            Trace.WriteLine("DSJ RaiseFinishedCallback Exception:" + ex.Message);
        }
    }
}
}
