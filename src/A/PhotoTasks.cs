/*
 * Runs photo and media jobs through the ah member of a VYX on background tasks derived from WEX.
 * TYX polls ReqUpdateCleanInfo for a count and reports it through an RMW event. HYX reads the
 * media list, passing each item and each progress step to callbacks, then refills the ag list. ZYX
 * sets a backup folder and hands the chosen items to CleanupFileToLocal, and GYX fetches one photo
 * with its size. Each class does its work in an override of I, and TYX, HYX and ZYX override DL to
 * call ah.Stop before base.DL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using ZALRELIN.Device;

namespace A
{
    #region Media
    class TYX : WEX
    {
        private VYX _pMedia;
        private RMW _pResultEvent;
        /// <summary>
        /// A null completion handler goes to the base, so the RMW event, when given, is the only
        /// report of the outcome.
        /// </summary>
        public TYX(VYX pMedia, RMW pResult, object syncObject)
            : base(null, syncObject)
        {
            this._pMedia = pMedia;
            this._pResultEvent = pResult;
        }

        protected override bool I(object state)
        {
            // Declared outside the try so that the catch path still reports the last count read.
            int nResCount = 0;
            try
            {
                Trace.WriteLine("Get Media DB Info Started");

                int nRetry = 0;
                // Polls until ReqUpdateCleanInfo returns non-zero, sleeping 400 ms after each
                // zero; nRetry reaches 6 on the sixth zero and the loop breaks, so there are at
                // most six calls and 2.4 s of sleep.
                while (nResCount == 0)
                {
                    Trace.WriteLine("Get Media DB Info RetryCnt - " + nRetry.ToString());
                    nResCount = this._pMedia.ah.ReqUpdateCleanInfo();
                    if (nResCount == 0)
                    {
                        System.Threading.Thread.Sleep(400);
                        nRetry++;
                        if (nRetry > 5)
                        {
                            break;
                        }
                    }
                }


                base.ZW = PRN.OK;

                Trace.WriteLine("Get Media DB Info Finished");

            }
            catch (Exception ex)
            {
                base.ZW = PRN.Fail;
                // The exception text is kept in WL beside the Fail state.
                this.WL = ex.Message;
            }

            if (_pResultEvent != null)
            {
                // Sent on success and failure alike, carrying ZW and the count, which is 0 when
                // every poll returned zero.
                _pResultEvent(this, new MMW(base.ZW, nResCount));
            }
            return base.ZW == PRN.OK;
        }

        /// <summary>
        /// ah.Stop is called before base.DL, and HYX and ZYX keep the same order.
        /// </summary>
        public override void DL()
        {
            this._pMedia.ah.Stop();
            base.DL();
        }
    }

    #endregion Media


    #region iPhoneMedia

    class HYX : WEX
    {
        private XMW _pMediaInfoCallBack;
        private NMW _pProgressCallBack;
        private VYX _pMedia;

        public HYX(VYX pMediaInfo, XMW pMediaInfoCB, NMW pProgCB, ZALRELIN.Device.SyncCompletedHandler pAsyncCompletedHandler, object syncObject)
            : base(pAsyncCompletedHandler, syncObject)
        {
            this._pMedia = pMediaInfo;
            this._pMediaInfoCallBack = pMediaInfoCB;
            this._pProgressCallBack = pProgCB;


        }

        protected override bool I(object state)
        {
            try
            {
                Trace.WriteLine("Get Media Info Started");
                // The one-argument MediaInfoCB is wrapped in AYX and the two-argument overload in
                // JYX, so each item goes to the info callback and each progress step to the
                // progress callback while the list is read.
                List<CIV.FIV> vRet = this._pMedia.ah.GetMediaList(new AYX(MediaInfoCB), new JYX(MediaInfoCB), this);
                Trace.WriteLine("Get Media Info Finished");

                //system media
                ((ZALRELIN.Device.DataItemList<CIV, NAP>)this._pMedia.ag).Clear();
                // The ag list is cleared only after GetMediaList returns, so a throw there keeps
                // the earlier contents, while a throw during the adds leaves the list partly
                // filled.
                foreach (CIV.FIV item in vRet)
                {
                    CIV pMedia = new CIV(_pMedia.ai, item);
                    ((ZALRELIN.Device.DataItemList<CIV, NAP>)this._pMedia.ag).Add(pMedia);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetDirectoryList - " + ex.Message);
                base.ZW = PRN.Fail;
            }

            // YB is called with whether ZW is OK, after success and failure alike.
            base.YB(base.ZW == PRN.OK);

            return base.ZW == PRN.OK;
        }

        private void MediaInfoCB(CIV.FIV pConts)
        {
            // The try keeps an exception thrown by a caller's callback out of GetMediaList; it is
            // only traced.
            try
            {
                CIV pMedia = new CIV(_pMedia.ai, pConts);
                //send message file info ok
                if (_pMediaInfoCallBack != null)
                {
                    _pMediaInfoCallBack(pMedia);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("MediaInfoCB - " + ex.Message);
            }
        }

        private void MediaInfoCB(long nFileCnt, CIV.FIV pInfo)
        {
            try
            {
                CIV pMedia = new CIV(_pMedia.ai, pInfo);
                //send message file info ok
                if (_pProgressCallBack != null)
                {
                    _pProgressCallBack(nFileCnt, pMedia);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ProcCB - " + ex.Message);
            }
        }

        public override void DL()
        {
            this._pMedia.ah.Stop();
            base.DL();
        }
    }

    #endregion iPhoneMedia


    #region CleanupMedia

    class ZYX : WEX
    {
        private NMW _pProgressCallBack;
        private VYX _pMedia;
        /// <summary>
        /// Each element must be a CIV, because the foreach below casts it; any other NAP throws
        /// InvalidCastException into the catch, which records Fail.
        /// </summary>
        private System.Collections.Generic.IList<NAP> _pCleanInfoLst;
        private string _szMediaCleanInfoPath;

        public ZYX(VYX pMediaInfo, System.Collections.Generic.IList<NAP> pCleanInfo, string szMediaCleanInfoPath, NMW pProgCB, ZALRELIN.Device.SyncCompletedHandler pAsyncCompletedHandler, object syncObject)
            : base(pAsyncCompletedHandler, syncObject)
        {
            this._pMedia = pMediaInfo;
            this._pProgressCallBack = pProgCB;
            this._szMediaCleanInfoPath = szMediaCleanInfoPath;
            this._pCleanInfoLst = pCleanInfo;
        }

        protected override bool I(object state)
        {
            try
            {
                Trace.WriteLine("Cleanup Started");
                // Must run before CleanupFileToLocal, because the backup path it sets is where
                // each original is copied; without it nothing is recompressed.
                bool bRes = this._pMedia.ah.SetBackupFolder(this._szMediaCleanInfoPath);
                if (!bRes)
                {
                    // The throw lands in the catch, so when the folder can't be set no cleanup
                    // runs and ZW becomes Fail.
                    throw new System.IO.IOException("SetBackupFolder " + this._szMediaCleanInfoPath);
                }
                List<CIV.FIV> pConts = new List<CIV.FIV>();
                foreach (CIV pCleanInfo in this._pCleanInfoLst)
                {
                    // Each CIV is unwrapped to its FIV through the JU member of XKQ<CIV.FIV>.
                    pConts.Add(((XKQ<CIV.FIV>)pCleanInfo).JU);
                }
                bool vRet = this._pMedia.ah.CleanupFileToLocal(pConts, new JYX(ProcCB), this);
                Trace.WriteLine("Cleanup Finished");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetDirectoryList - " + ex.Message);
                base.ZW = PRN.Fail;
            }

            // IW(100) and YB run after the catch as well, so they also happen when the cleanup
            // failed.
            base.IW(100);
            base.YB(base.ZW == PRN.OK);

            return base.ZW == PRN.OK;
        }

        private void ProcCB(long nFileCnt, CIV.FIV pInfo)
        {
            try
            {
                CIV pMedia = new CIV(_pMedia.ai, pInfo);
                //send message file info ok
                if (_pProgressCallBack != null)
                {
                    _pProgressCallBack(nFileCnt, pMedia);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ProcCB - " + ex.Message);
            }
        }

        public override void DL()
        {
            this._pMedia.ah.Stop();
            base.DL();
        }
    }

    #endregion CleanupMedia


    #region MMCallDBSearch

    class GYX : WEX
    {
        private VYX _pMedia;
        private NAP _pMediaInfo;
        private IMW _pCallBack;

        public GYX(VYX pMedia, NAP pMediaInfo, IMW pCallBack)
            : base(null, RKX.I)
        {
            this._pMedia = pMedia;
            this._pMediaInfo = pMediaInfo;
            this._pCallBack = pCallBack;
        }

        protected override bool I(object state)
        {
            try
            {
                long lFileSizeByte = 0;
                // IFX.I is the fallback image: with no media info the callback receives size 0 and
                // IFX.I.
                Image vRet = IFX.I;
                if (_pMediaInfo != null)
                {
                    CIV.FIV pFileInfo = ((XKQ<CIV.FIV>)RFX.I(_pMediaInfo)).JU;
                    vRet = this._pMedia.ah.GetPhoto(pFileInfo, out lFileSizeByte);
                }

                if (_pCallBack != null)
                {
                    _pCallBack(lFileSizeByte, vRet);
                }
            }
            catch (Exception ex)
            {
                // If GetPhoto throws, the callback is not invoked and the error is only traced.
                Trace.WriteLine("DBfile  get Photo - " + ex.Message);
            }


            return true;
        }

    }
    #endregion MMCallDBSearch
}
