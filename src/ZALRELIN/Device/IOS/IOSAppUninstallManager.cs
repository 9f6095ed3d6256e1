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
            ScanAppTask task = new ScanAppTask(this, scoring, clearArea, filter, syncCompletedHandler, tag);
            // Passing false to Start starts the scan task without suspending it.
            task.Start(false);            // 不挂起

            return task;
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
            UninstallAppTask task = new UninstallAppTask(this, clearList, clearArea, clearOption, syncCompletedHandler, tag);
            // Passing false starts the shared-folder clearing task without suspending it.
            task.Start(false);            // 不挂起

            return task;
        }
        #endregion

        #region public void Dispose()
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (appManager != null)
            {
                appManager = null;
            }
            // After Dispose, appList is replaced and appManager may be replaced, so calling AppList or
            // Clear afterwards may fail.
            this.appList.Clear();
            this.appList = null;
        }
        #endregion
        #region public System.Collections.Generic.List<IAppItem> AppList
        public System.Collections.Generic.List<IAppItem> AppList
        {
            get
            {
                return this.appList;
            }
        }
        #endregion
        #region public int AppCount
        public int AppCount
        {
            set { this.appCount = value; }
            get { return this.appCount; }
        }
        #endregion
        #region public System.Collections.Generic.List<IAppItem> UnignoredAppList
        public System.Collections.Generic.List<IAppItem> UnignoredAppList
        {
            get
            {
                return this.unignoredAppList;
            }
        }
        #endregion

        /// <summary>
        /// 存储所有垃圾文件路径,该路径可删除
        /// </summary>
        internal System.Collections.Generic.List<IAppItem> appList = null;
        /// <summary>
        /// Built from device.BaseDevice in the constructor. ScanAppTask uses this object for scanning, and
        /// ScanAppTask.Cancel calls its SetCancle() method to stop a scan.
        /// </summary>
        internal AppManger appManager = null;
        /// <summary>
        /// Holds the result count written by the scan through a ref argument. Zero makes ScanAppTask scan
        /// again.
        /// </summary>
        internal int appCount = 0;
        /// <summary>
        /// Receives the scan list of apps that have no ignore rules applied.
        /// </summary>
        internal System.Collections.Generic.List<IAppItem> unignoredAppList = null;

        #region public IOSAppUninstallManager(IOSDevice device)
        public IOSAppUninstallManager(IOSDevice device)
        {
            this.m_device = device;
            this.appList = new System.Collections.Generic.List<IAppItem>();
            this.appManager = new AppManger(device.BaseDevice);
            this.unignoredAppList = new System.Collections.Generic.List<IAppItem>();
        }
        #endregion
    }
}
