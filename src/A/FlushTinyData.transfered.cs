using A;
using System;
using System.Threading;


namespace A
{
    /// <summary>
    /// Runs one scan or clean for a single rubbish type on its task, and reports progress through
    /// the WEX base.
    /// </summary>
    internal class DEX : WEX
    {
        private OEX scanResult;
        private ZALRELIN.Device.RubbishFileType fileType;
        private JVL device;
        private AMW cleanedHandler;
        private OYX dataCleaner;
        private RYX fileCleaner;
        private FYX mediaCleaner;
        private CYX messageCleaner;
        private UYX thumbnailCleaner;
        private bool cancelled;
        private bool isScanning;
        private TMW currentHandler;
        public DEX(OEX scanResult, ZALRELIN.Device.RubbishFileType fileType, JVL device, TMW currentHandler, AMW cleanedHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, bool isScanning, object state) : base(completedHandler, state)
        {
            this.scanResult = scanResult;
            this.fileType = fileType;
            this.device = device;
            this.cleanedHandler = cleanedHandler;
            this.currentHandler = currentHandler;
            this.isScanning = isScanning;
        }

        protected override bool I(object state)
        {
            try
            {
                bool scanning = this.isScanning;
                if (scanning)
                {
                    scanResult.LL(fileType, EIN.Begin);
                    Scan();
                    // A cancelled scan still records success on scanResult.
                    base.ZW = (cancelled ? PRN.IV : PRN.I);
                    if (scanResult != null)
                    {
                        scanResult.LL(fileType, EIN.Succeed);
                    }
                }
                else
                {
                    bool cleaned = false;
                    this.Clean(ref cleaned);
                    // Cancellation overrides the result, so the task never reports success after a
                    // cancel.
                    base.ZW = (cleaned ? PRN.I : PRN.DL);
                    bool wasCancelled = cancelled;
                    if (wasCancelled)
                    {
                        base.ZW = PRN.IV;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(EEX.I(HEX.I(23334), ex.Message));
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                base.ZW = PRN.DL;
                if (isScanning && scanResult != null)
                {
                    scanResult.LL(fileType, EIN.Failed);
                }
            }
            System.Diagnostics.Trace.Flush();
            // The task completes with success only when the status is PRN.I.
            base.YB(base.ZW == PRN.I);
            return base.ZW == PRN.I;
        }
        public override void DL()
        {
            try
            {
                // Cancel runs on the thread pool because it can block for up to 5 seconds waiting
                // for the cleaner to be created.
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.Cancel));
                base.DL();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(EEX.I(HEX.I(23375), ex.Message));
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
            System.Diagnostics.Trace.Flush();
        }
        /// <summary>
        /// Polls up to 10 times, 500 ms apart, for the cleaner to be created, so a cancel that
        /// arrives just after start still reaches it.
        /// </summary>
        void WaitForCleaner(Func<object> getCleaner)
        {
            for (int attempt = 0; attempt < 10; attempt++)
            {
                Thread.Sleep(500);
                bool ready = getCleaner() != null;
                if (ready)
                {
                    break;
                }
            }
        }
        private void Clean(ref bool cleaned)
        {
            switch (fileType)
            {
                // After a successful clean, the matching list in scanResult is cleared so those
                // items are not cleaned twice.
                case (ZALRELIN.Device.RubbishFileType)5:
                    {
                        dataCleaner = new OYX(device);
                        System.Diagnostics.Trace.WriteLine(HEX.I(23424));
                        bool result = dataCleaner.I(scanResult.eg, this, cleanedHandler, currentHandler);
                        bool succeeded = result;
                        if (succeeded)
                        {
                            cleaned = true;
                            scanResult.eg.Clear();
                        }
                        else
                        {
                            cleaned = false;
                        }
                        System.Diagnostics.Trace.WriteLine(HEX.I(23481));
                        break;
                    }
                case (ZALRELIN.Device.RubbishFileType)6:
                    {
                        fileCleaner = new RYX(device);
                        System.Diagnostics.Trace.WriteLine(HEX.I(23534));
                        cleaned = fileCleaner.I(scanResult.el, this, cleanedHandler, currentHandler);
                        System.Diagnostics.Trace.WriteLine(HEX.I(23595));
                        bool succeeded = cleaned;
                        if (succeeded)
                        {
                            scanResult.el.Clear();
                        }
                        break;
                    }
                case (ZALRELIN.Device.RubbishFileType)4:
                    {
                        mediaCleaner = new FYX(device);
                        System.Diagnostics.Trace.WriteLine(HEX.I(23652));
                        bool result = mediaCleaner.I(scanResult.ek, this, cleanedHandler, currentHandler);
                        bool succeeded = result;
                        if (succeeded)
                        {
                            cleaned = true;
                            scanResult.ek.Clear();
                        }
                        else
                        {
                            cleaned = false;
                        }
                        System.Diagnostics.Trace.WriteLine(HEX.I(23723));
                        break;
                    }
                case ZALRELIN.Device.RubbishFileType.SMS:
                    {
                        messageCleaner = new CYX(device);
                        System.Diagnostics.Trace.WriteLine(HEX.I(23790));
                        bool result = messageCleaner.I(scanResult.eh, this, cleanedHandler, currentHandler);
                        bool succeeded = result;
                        if (succeeded)
                        {
                            cleaned = true;
                            scanResult.eh.Clear();
                        }
                        else
                        {
                            cleaned = false;
                        }
                        System.Diagnostics.Trace.WriteLine(HEX.I(23855));
                        break;
                    }
                case ZALRELIN.Device.RubbishFileType.Thumbnail:
                    {
                        thumbnailCleaner = new UYX(device);
                        System.Diagnostics.Trace.WriteLine(HEX.I(23916));
                        bool result = thumbnailCleaner.I(scanResult.ei, this, cleanedHandler, currentHandler);
                        bool succeeded = result;
                        if (succeeded)
                        {
                            cleaned = true;
                            scanResult.ei.Clear();
                        }
                        else
                        {
                            cleaned = false;
                        }
                        System.Diagnostics.Trace.WriteLine(HEX.I(23997));
                        break;
                    }
                default:
                    throw new ArgumentException(SKX.I(HEX.I(24074), fileType));
            }
            System.Diagnostics.Trace.Flush();
        }
        private void Scan()
        {
            switch (fileType)
            {
                // Each case clears the old result first, so a failed scan leaves an empty list
                // rather than stale items.
                case (ZALRELIN.Device.RubbishFileType)5:
                    {
                        scanResult.eg.Clear();
                        dataCleaner = new OYX(device);
                        System.Diagnostics.Trace.WriteLine(HEX.I(24125));
                        scanResult.eg = dataCleaner.I(this, cleanedHandler, currentHandler);
                        System.Diagnostics.Trace.WriteLine(HEX.I(24176));
                        break;
                    }
                case (ZALRELIN.Device.RubbishFileType)6:
                    {
                        scanResult.el.Clear();
                        fileCleaner = new RYX(device);
                        System.Diagnostics.Trace.WriteLine(HEX.I(24223));
                        scanResult.el = fileCleaner.I(this, cleanedHandler, currentHandler);
                        System.Diagnostics.Trace.WriteLine(HEX.I(24278));
                        break;
                    }
                case (ZALRELIN.Device.RubbishFileType)4:
                    {
                        scanResult.ek.Clear();
                        mediaCleaner = new FYX(device);
                        System.Diagnostics.Trace.WriteLine(HEX.I(24329));
                        scanResult.ek = mediaCleaner.I(this, cleanedHandler, currentHandler);
                        System.Diagnostics.Trace.WriteLine(HEX.I(24394));
                        break;
                    }
                case ZALRELIN.Device.RubbishFileType.SMS:
                    {
                        scanResult.eh.Clear();
                        messageCleaner = new CYX(device);
                        System.Diagnostics.Trace.WriteLine(HEX.I(24455));
                        scanResult.eh = messageCleaner.I(this, cleanedHandler, currentHandler);
                        System.Diagnostics.Trace.WriteLine(HEX.I(24514));
                        break;
                    }
                case ZALRELIN.Device.RubbishFileType.Thumbnail:
                    {
                        scanResult.ei.Clear();
                        thumbnailCleaner = new UYX(device);
                        System.Diagnostics.Trace.WriteLine(HEX.I(24569));
                        scanResult.ei = thumbnailCleaner.I(this, cleanedHandler, currentHandler);
                        System.Diagnostics.Trace.WriteLine(HEX.I(24644));
                        break;
                    }
                default:
                    throw new ArgumentException(SKX.I(HEX.I(24074), fileType));
            }
            System.Diagnostics.Trace.Flush();
        }
        private void Cancel(object state)
        {
            // Set before waiting, so the task reports a cancel even when no cleaner is ever
            // created.
            cancelled = true;
            switch (fileType)
            {
                case (ZALRELIN.Device.RubbishFileType)5:
                    {
                        System.Diagnostics.Trace.WriteLine(EEX.I(HEX.I(24715), !isScanning ? HEX.I(24783) : HEX.I(24774)));
                        WaitForCleaner(() => dataCleaner);
                        if (dataCleaner != null)
                        {
                            dataCleaner.I();
                        }
                        break;
                    }
                case (ZALRELIN.Device.RubbishFileType)6:
                    {
                        string format = HEX.I(24796);
                        string mode;
                        if (isScanning)
                        {
                            mode = HEX.I(24774);
                        }
                        else
                        {
                            mode = HEX.I(24783);
                        }
                        System.Diagnostics.Trace.WriteLine(EEX.I(format, mode));
                        WaitForCleaner(() => fileCleaner);
                        if (fileCleaner != null)
                        {
                            fileCleaner.I();
                        }
                        break;
                    }
                case (ZALRELIN.Device.RubbishFileType)4:
                    {
                        System.Diagnostics.Trace.WriteLine(EEX.I(HEX.I(24861), !isScanning ? HEX.I(24783) : HEX.I(24774)));
                        WaitForCleaner(() => mediaCleaner);
                        if (mediaCleaner != null)
                        {
                            mediaCleaner.I();
                        }
                        break;
                    }
                case ZALRELIN.Device.RubbishFileType.SMS:
                    {
                        System.Diagnostics.Trace.WriteLine(EEX.I(HEX.I(24920), !isScanning ? HEX.I(24783) : HEX.I(24774)));
                        WaitForCleaner(() => messageCleaner);
                        if (messageCleaner != null)
                        {
                            messageCleaner.I();
                        }
                        break;
                    }
                case ZALRELIN.Device.RubbishFileType.Thumbnail:
                    {
                        System.Diagnostics.Trace.WriteLine(EEX.I(HEX.I(24973), !isScanning ? HEX.I(24783) : HEX.I(24774)));
                        WaitForCleaner(() => thumbnailCleaner);
                        if (thumbnailCleaner != null)
                        {
                            thumbnailCleaner.I();
                        }
                        break;
                    }
                default:
                    throw new ArgumentException(SKX.I(HEX.I(24074), fileType));
            }
        }
    }

	/// <summary>
	/// Adapts the task to the progress interface; EQ returns the last value passed to HQ, not the
	/// base task's progress.
	/// </summary>
	internal class WEX : YMN, LEX
	{
		private int progress;
		public WEX(ZALRELIN.Device.SyncCompletedHandler handler, object state) : base(handler, state)
		{
		}
		public void HQ(int percent)
		{
			this.progress = percent;
			base.IW(percent);
		}
		public int ZQ
		{
			get
			{
				return base.TW;
			}
			set
			{
				base.TW = value;
			}
		}
		public string GQ
		{
			get
			{
				return base.WL;
			}
			set
			{
				base.WL = value;
			}
		}
		public PRN YQ
		{
			get
			{
				return base.ZW;
			}
			set
			{
				base.ZW = value;
			}
		}
		public int EQ
		{
			get
			{
				return this.progress;
			}
			private set
			{
				this.progress = value;
			}
		}
	}
}
