using System;
using System.Collections.Generic;
using ZALRELIN;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class IOSAppUninstallManager : IAppUninstallManager, System.IDisposable
    {
        IOSDevice m_device;

        #region public IAsyncTask ScanApps(int scoring, AppItemChangedHandler clearArea, AppItemChangedHandler filter, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        /// <summary>
        /// App垃圾文件清理
        /// </summary>
        /// <param name="scoring"></param>
        /// <param name="clearArea"></param>
        /// <returns></returns>
        public IAsyncTask ScanApps(int scoring, AppItemChangedHandler clearArea, AppItemChangedHandler filter, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        {
            ScanAppTask __task = new ScanAppTask(this, scoring, clearArea, filter, syncCompletedHandler, tag);
            // Passing false to Start starts the scan task without suspending it.
            bool __RB = __task.Start(false);            // 不挂起

            return __task;
        }
        #endregion

        #region public IAsyncTask UninstallApps(System.Collections.Generic.List<IAppItem> clearList, AppItemChangedHandler clearArea, AppUninstallResultHandler clearOption, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        /// <summary>
        /// 共享目录清理
        /// </summary>
        /// <returns></returns>
        public IAsyncTask UninstallApps(System.Collections.Generic.List<IAppItem> clearList,
                           AppItemChangedHandler clearArea, AppUninstallResultHandler clearOption, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object tag)
        {
            UninstallAppTask __task = new UninstallAppTask(this, clearList, clearArea, clearOption, syncCompletedHandler, tag);
            // Passing false starts the shared-folder clearing task without suspending it.
            bool __RB = __task.Start(false);            // 不挂起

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
                j = null;
            }
            // After Dispose, i is replaced and j may be replaced, so calling AppList or Clear
            // afterwards may fail.
            this.i.Clear();
            this.i = null;
        }
        #endregion
        #region public System.Collections.Generic.List<IAppItem> AppList
        public System.Collections.Generic.List<IAppItem> AppList
        {
            get
            {
                return this.i;
            }
        }
        #endregion
        #region public int AppCount
        public int AppCount
        {
            set { this.k = value; }
            get { return this.k; }
        }
        #endregion
        #region public System.Collections.Generic.List<IAppItem> UnignoredAppList
        public System.Collections.Generic.List<IAppItem> UnignoredAppList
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
        internal System.Collections.Generic.List<IAppItem> i = null;
        /// <summary>
        /// Built from device.BaseDevice in the constructor. ScanAppTask uses this object for scanning, and
        /// ScanAppTask.Cancel calls its SetCancle() method to stop a scan.
        /// </summary>
        internal AppManger j = null;
        /// <summary>
        /// Holds the result count written by the scan through a ref argument. Zero makes ScanAppTask scan
        /// again.
        /// </summary>
        internal int k = 0;
        /// <summary>
        /// Receives the scan list of apps that have no ignore rules applied.
        /// </summary>
        internal System.Collections.Generic.List<IAppItem> l = null;

        #region public IOSAppUninstallManager(IOSDevice device)
        public IOSAppUninstallManager(IOSDevice device)
        {
            this.m_device = device;
            this.i = new System.Collections.Generic.List<IAppItem>();
            this.j = new AppManger(device.BaseDevice);
            this.l = new System.Collections.Generic.List<IAppItem>();
        }
        #endregion
    }
}
