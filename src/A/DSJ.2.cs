using System;
using System.Collections.Generic;
using ZALRELIN;

namespace A
{
    /// <summary>
    /// Plain data for one file entry, built either from a path alone or from a device item.
    /// </summary>
    public class FSJ
    {
        public QYE FileType;
        public long Size;
        public string FullPath;
        public string Name;
        public string Description;
        public DateTime CreateTime;
        public DateTime ModifyTime;
        public DateTime AccessTime;

        /// <summary>
        /// Only the path and name are set here. Size, type and the times keep their default values.
        /// </summary>
        public FSJ(string path)
        {
            FullPath = path;
            Name = RPK.I(path);
        }

        public FSJ(PYE item)
        {
            Name = item.BE;
            FullPath = item.SG;
            FileType = item.UI;
            Size = item.GAB;
            Description = item.GZ;
            CreateTime = item.HZ;
            ModifyTime = item.IZ;
            AccessTime = item.JZ;
        }
    }

    /// <summary>
    /// Owns the device file system, file list and storage objects, and starts the tasks that run
    /// against them.
    /// </summary>
    internal class KSJ : GPC, IDisposable
    {
        private NYF poDevice;
        internal ZVF poFileList;
        internal SSJ poStorage;
        internal YVF poFileSystem;

        public KSJ(NYF device)
        {
            poDevice = device;
            poFileSystem = new YVF(device.LB, new YVF.XVF());
            poFileList = new ZVF(poFileSystem);
            poStorage = new SSJ(device.VC);
        }

        /// <summary>
        /// Each call starts a task asynchronously and returns it at once so the caller can track it
        /// or cancel it.
        /// </summary>
        public AGK I(KPC handler, object cookie)
        {
            VSJ oTask = new VSJ(this, handler, cookie);
            bool bStarted = oTask.IB(false);
            return oTask;
        }

        public AGK Z(HPC request, IPC progress, ZALRELIN.Device.SyncCompletedHandler OnSyncCompleted, object syncCookie)
        {
            WSJ oTask = new WSJ(this, request, progress, OnSyncCompleted, syncCookie);
            oTask.IB(false);
            return oTask;
        }

        public AGK AB(IList<MDI> items, string dstPath, IPC progress, ZALRELIN.Device.SyncCompletedHandler OnSyncCompleted, object syncCookie)
        {
            XSJ oTask = new XSJ(this, items, dstPath, progress, OnSyncCompleted, syncCookie);
            bool bStarted = oTask.IB(false);
            return oTask;
        }

        public void BB(MDI item, JPC callback)
        {
            YSJ oTask = new YSJ(this, item, callback);
            oTask.IB(false);
        }

        /// <summary>
        /// Only the file list is released. Calling Dispose again does nothing because the list is
        /// then null.
        /// </summary>
        public void Dispose()
        {
            if (poFileList != null)
            {
                poFileList.Clear();
                poFileList = null;
            }
        }

        public SDI CB
        {
            get
            {
                return poFileList;
            }
        }
    }
}
