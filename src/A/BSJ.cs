using System;
using System.Collections.Generic;
using ZALRELIN;

namespace A
{
    internal class BSJ : CPC, System.IDisposable
    {
        NYF m_device;

        #region public AGK I(int scoring, DPC clearArea, DPC filter, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        /// <summary>
        /// App垃圾文件清理
        /// </summary>
        /// <param name="scoring"></param>
        /// <param name="clearArea"></param>
        /// <returns></returns>
        public AGK I(int scoring, DPC clearArea, DPC filter, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        {
            CSJ __task = new CSJ(this, scoring, clearArea, filter, syncCompletedHandler, tag);
            // Passing false to IB starts the scan task without suspending it.
            bool __RB = __task.IB(false);            // 不挂起

            return __task;
        }
        #endregion

        #region public AGK Z(System.Collections.Generic.List<BPC> clearList, DPC clearArea, EPC clearOption, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        /// <summary>
        /// 共享目录清理
        /// </summary>
        /// <returns></returns>
        public AGK Z(System.Collections.Generic.List<BPC> clearList,
                           DPC clearArea, EPC clearOption, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        {
            DSJ __task = new DSJ(this, clearList, clearArea, clearOption, syncCompletedHandler, tag);
            // Passing false starts the shared-folder clearing task without suspending it.
            bool __RB = __task.IB(false);            // 不挂起

            return __task;
        }
        #endregion

        #region public void Dispose()
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (j != null)
            {
                j = LUJ.I;
            }
            // After Dispose, i is replaced and j may be replaced, so calling AB or Clear
            // afterwards may fail.
            this.i.Clear();
            this.i = MUJ.I;
        }
        #endregion
        #region public System.Collections.Generic.List<BPC> AB
        public System.Collections.Generic.List<BPC> AB
        {
            get
            {
                return this.i;
            }
        }
        #endregion
        #region public int BB
        public int BB
        {
            set { this.k = value; }
            get { return this.k; }
        }
        #endregion
        #region public System.Collections.Generic.List<BPC> CB
        public System.Collections.Generic.List<BPC> CB
        {
            get
            {
                return this.l;
            }
        }
        #endregion

        /// <summary>
        /// 存储所有垃圾文件路径,该路径可删除
        /// </summary>
        internal System.Collections.Generic.List<BPC> i = null;
        /// <summary>
        /// Built from device.VC in the constructor. CSJ uses this object for scanning, and CSJ.AB
        /// calls its I() method to stop a scan.
        /// </summary>
        internal LSJ j = null;
        /// <summary>
        /// Holds the result count written by the scan through a ref argument. Zero makes CSJ scan
        /// again.
        /// </summary>
        internal int k = 0;
        /// <summary>
        /// Receives the scan list of apps that have no ignore rules applied.
        /// </summary>
        internal System.Collections.Generic.List<BPC> l = null;

        #region public BSJ(NYF device)
        public BSJ(NYF device)
        {
            this.m_device = device;
            this.i = new System.Collections.Generic.List<BPC>();
            this.j = new LSJ(device.VC);
            this.l = new System.Collections.Generic.List<BPC>();
        }
        #endregion
    }
}
