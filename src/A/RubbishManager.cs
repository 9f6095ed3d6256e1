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
    /// <summary>
    /// Holds the junk-file lists for one device and a state per file category.
    /// </summary>
    internal class RubbishManager : HMW, IDisposable
    {
        public RubbishManager(OJV device)
        {
            this.device = device;
            this.apps = new AppRubbishCollection();
            this.firstTypeFiles = new RubbishFileList();
            this.secondTypeFiles = new RubbishFileList();
            this.thirdTypeFiles = new RubbishFileList();
            this.fourthTypeFiles = new RubbishFileList();
            this.sixthTypeFiles = new RubbishFileList();
            this.states = new Dictionary<RubbishFileType, EIN>();
            // States exist only for categories 1 to 6; GetState with any other value throws
            // KeyNotFoundException.
            this.states.Add((RubbishFileType)5, default(EIN));
            this.states.Add((RubbishFileType)6, default(EIN));
            this.states.Add((RubbishFileType)3, default(EIN));
            this.states.Add((RubbishFileType)4, default(EIN));
            this.states.Add((RubbishFileType)1, default(EIN));
            this.states.Add((RubbishFileType)2, default(EIN));
        }

        /// <summary>
        /// Scan and Clean build the same task and differ only in the scan flag passed to DEX.
        /// </summary>
        public XJN Scan(RubbishFileType type, TMW progress, AMW notify, SyncCompletedHandler completed, object state)
        {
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
        /// Assigning through the indexer adds a missing key rather than failing, so the catch only
        /// matters once states is replaced in Dispose.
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
        /// Clears every list and the state table, then swaps in the values from YFX, EFX and KFX;
        /// lists are checked for null so a second call does no harm.
        /// </summary>
        public void Dispose()
        {
            if(this.apps != null)
            {
                this.apps.Clear();
                this.apps = YFX.I;
            }
            if(this.firstTypeFiles != null)
            {
                this.firstTypeFiles.Clear();
                this.firstTypeFiles = EFX.I;
            }
            if(this.secondTypeFiles != null)
            {
                this.secondTypeFiles.Clear();
                this.secondTypeFiles = EFX.I;
            }
            if(this.thirdTypeFiles != null)
            {
                this.thirdTypeFiles.Clear();
                this.thirdTypeFiles = EFX.I;
            }
            if(this.fourthTypeFiles != null)
            {
                this.fourthTypeFiles.Clear();
                this.fourthTypeFiles = EFX.I;
            }
            if(this.sixthTypeFiles != null)
            {
                this.sixthTypeFiles.Clear();
                this.sixthTypeFiles = EFX.I;
            }
            if(this.states != null)
            {
                this.states.Clear();
                this.states = KFX.I;
            }
        }

        /// <summary>
        /// Categories 0 and 5 have no file list and return null; any value outside 0 to 6 throws.
        /// </summary>
        public YMW GetFileList(RubbishFileType type)
        {
            switch(type)
            {
                case (RubbishFileType)6:
                    return this.sixthTypeFiles;
                case (RubbishFileType)3:
                    return this.thirdTypeFiles;
                case (RubbishFileType)4:
                    return this.fourthTypeFiles;
                case (RubbishFileType)1:
                    return this.firstTypeFiles;
                case (RubbishFileType)2:
                    return this.secondTypeFiles;
                case (RubbishFileType)0:
                case (RubbishFileType)5:
                    return null;
            }
            throw new ArgumentException("Invalide value of Rubbish file type:" + type.ToString());
        }

        public ZMW Apps
        {
            get
            {
                return this.apps;
            }
        }

        internal AppRubbishCollection apps;
        internal RubbishFileList firstTypeFiles;
        internal RubbishFileList secondTypeFiles;
        internal RubbishFileList thirdTypeFiles;
        internal RubbishFileList fourthTypeFiles;
        internal RubbishFileList sixthTypeFiles;
        private OJV device;
        private Dictionary<ZALRELIN.Device.RubbishFileType, EIN> states;
    }
}
