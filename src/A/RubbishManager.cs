/*
 * Holds a device's rubbish results by category: the per-app collection, five file lists and a
 * state value for each of six categories. Scan and Clean each build a DEX task with this manager
 * and the device's ZW, start it with PL(false) and return it. GetFileList and Apps hand out the
 * live list objects. Dispose clears every list and the state map, then replaces each reference
 * with YFX.I, EFX.I or KFX.I.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using CleanWipe;
using Utility;
using ZALRELIN.Device;
using StreamHelper;
using AppleMobileDevice;


namespace A
{
    internal class RubbishManager : HMW, IDisposable
    {
        /// <summary>
        /// Every list starts empty, so GetFileList and Apps return usable objects before any scan.
        /// </summary>
        public RubbishManager(OJV device)
        {
            this.device = device;
            this.apps = new AppRubbishCollection();
            this.logFileList = new RubbishFileList();
            this.photoVideoList = new RubbishFileList();
            this.iTunesRadioList = new RubbishFileList();
            this.iTunesSyncList = new RubbishFileList();
            this.downloadTempList = new RubbishFileList();
            this.states = new Dictionary<RubbishFileType, EIN>();
            // States exist only for the six categories; GetState with any other value throws
            // KeyNotFoundException.
            this.states.Add(RubbishFileType.AppRubbish, default(EIN));
            this.states.Add(RubbishFileType.DownloadTemp, default(EIN));
            this.states.Add(RubbishFileType.ITunesRadio, default(EIN));
            this.states.Add(RubbishFileType.ITunesSync, default(EIN));
            this.states.Add(RubbishFileType.LogFile, default(EIN));
            this.states.Add(RubbishFileType.PhotoVideo, default(EIN));
        }

        public XJN Scan(RubbishFileType type, TMW progress, AMW notify, SyncCompletedHandler completed, object state)
        {
            // Scan passes true where Clean passes false; otherwise the two calls build and start
            // the task the same way.
            DEX task = new DEX(this, type, this.device.ZW, progress, notify, completed, true, state);
            task.PL(false);
            return task;
        }

        public XJN Clean(RubbishFileType type, TMW progress, AMW notify, SyncCompletedHandler completed, object state)
        {
            DEX task = new DEX(this, type, this.device.ZW, progress, notify, completed, false, state);
            task.PL(false);
            return task;
        }

        public EIN GetState(RubbishFileType type)
        {
            return this.states[type];
        }

        /// <summary>
        /// Assigning through the indexer adds a missing key instead of throwing, so SetState with a
        /// new type lets GetState succeed for that type afterwards. The empty catch absorbs other
        /// failures, such as a null states reference.
        /// </summary>
        public void SetState(RubbishFileType type, EIN state)
        {
            try
            {
                this.states[type] = state;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears each collection before replacing the reference, so any caller still holding a
        /// list from Apps or GetFileList sees it empty.
        /// </summary>
        public void Dispose()
        {
            if(this.apps != null)
            {
                this.apps.Clear();
                this.apps = YFX.I;
            }
            if(this.logFileList != null)
            {
                this.logFileList.Clear();
                this.logFileList = EFX.I;
            }
            if(this.photoVideoList != null)
            {
                this.photoVideoList.Clear();
                this.photoVideoList = EFX.I;
            }
            if(this.iTunesRadioList != null)
            {
                this.iTunesRadioList.Clear();
                this.iTunesRadioList = EFX.I;
            }
            if(this.iTunesSyncList != null)
            {
                this.iTunesSyncList.Clear();
                this.iTunesSyncList = EFX.I;
            }
            if(this.downloadTempList != null)
            {
                this.downloadTempList.Clear();
                this.downloadTempList = EFX.I;
            }
            if(this.states != null)
            {
                this.states.Clear();
                this.states = KFX.I;
            }
        }

        /// <summary>
        /// None and AppRubbish have no file list and return null; a value that names no category throws.
        /// </summary>
        public YMW GetFileList(RubbishFileType type)
        {
            switch(type)
            {
                case RubbishFileType.DownloadTemp:
                    return this.downloadTempList;
                case RubbishFileType.ITunesRadio:
                    return this.iTunesRadioList;
                case RubbishFileType.ITunesSync:
                    return this.iTunesSyncList;
                case RubbishFileType.LogFile:
                    return this.logFileList;
                case RubbishFileType.PhotoVideo:
                    return this.photoVideoList;
                case RubbishFileType.None:
                case RubbishFileType.AppRubbish:
                    return null;
            }
            throw new ArgumentException("Invalide value of Rubbish file type:" + type.ToString());
        }

        /// <summary>
        /// Returns the live collection through the ZMW interface, not a copy.
        /// </summary>
        public ZMW Apps
        {
            get
            {
                return this.apps;
            }
        }

        /// <summary>
        /// Internal, so other types in the assembly can fill or replace these lists directly;
        /// GetFileList and Apps return whichever objects are held at the time of the call.
        /// </summary>
        internal AppRubbishCollection apps;
        internal RubbishFileList logFileList;
        internal RubbishFileList photoVideoList;
        internal RubbishFileList iTunesRadioList;
        internal RubbishFileList iTunesSyncList;
        internal RubbishFileList downloadTempList;
        private OJV device;
        private Dictionary<ZALRELIN.Device.RubbishFileType, EIN> states;
    }
}
