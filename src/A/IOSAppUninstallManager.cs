/*
 * Runs two kinds of task against one shared manager. ScanApps and UninstallApps each build an MTJ
 * subclass, call FB(false) on it and return it as an MMK. ScanAppTask clears the manager's lists,
 * asks its QSJ for packages up to six times until appCount turns non-zero, then copies both
 * returned lists into the manager. UninstallAppTask hands the given packages to the QSJ one at a
 * time, with callbacks and progress. Both tasks end with LC(100) and UE, and report success only
 * when RC is AKK.IllIllIllIllIl.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace A
{
    /// <summary>
    /// Holds the lists that ScanAppTask fills: appList gets the main list, unignoredAppList the
    /// second list, and appCount the count that ends the retry loop.
    /// </summary>
    internal class IOSAppUninstallManager : RMC, IDisposable
    {
        private CNF device;
        internal List<QMC> appList;
        internal QSJ appManager;
        /// <summary>
        /// Written by the QSJ through a ref argument during a scan; zero makes the scan try again.
        /// </summary>
        internal int appCount;
        internal List<QMC> unignoredAppList;

        public IOSAppUninstallManager(CNF I)
        {
            device = I;
            appList = new List<QMC>();
            // The QSJ is built from the device's PC member and is shared by both task types.
            appManager = new QSJ(I.PC);
            unignoredAppList = new List<QMC>();
        }
        /// <summary>
        /// 运行CydiaHttp
        /// </summary>
        public MMK ScanApps(int I, SMC Z, SMC AB, BKK BB, object CB)
        {
            ScanAppTask request = new ScanAppTask(this, I, Z, AB, BB, CB);
            // The task is returned right after FB(false); its results go into AppList and
            // UnignoredAppList, which it clears at the start of each run.
            request.FB(false);
            return request;
        }
        /// <summary>
        /// 去安装，卸载，更新插件
        /// </summary>
        public MMK UninstallApps(List<QMC> I, SMC Z, TMC AB, BKK BB, object CB)
        {
            UninstallAppTask request = new UninstallAppTask(this, I, Z, AB, BB, CB);
            request.FB(false);
            return request;
        }
        /// <summary>
        /// 实现 System.IDisposable
        /// </summary>
        public void Dispose()
        {
            // appList is cleared before it is replaced, so a list obtained earlier from AppList is
            // emptied too; unignoredAppList is left as is.
            if (appManager != null)
            {
                appManager = QUJ.I;
            }
            appList.Clear();
            appList = RUJ.I;
        }

        public List<QMC> AppList
        {
            get { return appList; }
        }

        public int AppCount
        {
            get { return appCount; }
            set { appCount = value; }
        }

        public List<QMC> UnignoredAppList
        {
            get { return unignoredAppList; }
        }
    }

    internal class ScanAppTask : MTJ
    {
        private IOSAppUninstallManager owner;
        private SMC packageInfoBlock;
        private SMC packageListCompleteBlock;
        private int timeoutSeconds;
        private bool cancelled;

        public ScanAppTask(IOSAppUninstallManager I, int Z, SMC AB, SMC BB, BKK CB, object DB)
            : base(CB, DB)
        {
            this.owner = I;
            this.packageInfoBlock = AB;
            this.packageListCompleteBlock = BB;
            this.timeoutSeconds = Z;
        }

        public override void AB()
        {
            // cancelled is set before appManager is asked to stop, so the retry loop sees it once the
            // pending call returns.
            this.cancelled = true;
            if (this.owner.appManager != null)
            {
                this.owner.appManager.I();
            }

            base.AB();
        }

        protected override bool I(object I)
        {
            try
            {
                // cancelled is reset here, so an AB that arrives before this point does not stop
                // the scan; both lists and appCount are reset too, so a second scan does not
                // append to the first one's results.
                this.cancelled = false;
                RC = AKK.IllIllIllIllIl;
                this.owner.appList.Clear();
                Trace.WriteLine(BUJ.I(1061));
                List<TSJ> packages = new List<TSJ>();
                List<TSJ> otherPackages = new List<TSJ>();
                this.owner.unignoredAppList.Clear();
                this.owner.appCount = 0;
                int attempts = 0;
                // Attempts are counted after each call: while appCount stays 0, the loop makes six
                // calls, sleeping 300 ms after each of the first five, then gives up with RC still
                // success.
                while (this.owner.appCount == 0 && !this.cancelled)
                {
                    Trace.Flush();
                    // appCount is passed by ref straight from the owner, otherPackages is replaced
                    // through ref, and the task itself goes in as the last argument.
                    packages = this.owner.appManager.I(ref this.owner.appCount, ref otherPackages, this.timeoutSeconds, this.packageInfoBlock, this.packageListCompleteBlock, this);
                    attempts++;
                    Trace.WriteLine(FUJ.I(BUJ.I(1096), attempts.ToString()));
                    if (this.owner.appCount == 0)
                    {
                        if (!this.cancelled)
                        {
                            if (attempts > 5)
                            {
                                break;
                            }
                            Thread.Sleep(300);
                        }
                    }
                }

                Trace.WriteLine(BUJ.I(1129));
                // Only the lists from the last call are copied, and TSJ items go into the QMC
                // lists as they are.
                foreach (TSJ package in packages)
                {
                    this.owner.appList.Add(package);
                }
                foreach (TSJ otherPackage in otherPackages)
                {
                    this.owner.unignoredAppList.Add(otherPackage);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(FUJ.I(BUJ.I(1160), ex.Message));
                Trace.WriteLine(ex.StackTrace);
                RC = AKK.IllIllIllIllII;
            }

            // Progress reaches 100 and UE is called whether the scan succeeded or threw.
            LC(100);
            this.UE(this.RC == AKK.IllIllIllIllIl);
            return this.RC == AKK.IllIllIllIllIl;
        }
    }

    internal class UninstallAppTask : MTJ
    {
        private IOSAppUninstallManager owner;
        private List<QMC> packages;
        private SMC packageInfoBlock;
        private TMC installedCallback;
        private bool cancelled;

        public UninstallAppTask(IOSAppUninstallManager I, List<QMC> Z, SMC AB, TMC BB, BKK CB, object DB)
            : base(CB, DB)
        {
            this.owner = I;
            this.packages = Z;
            this.packageInfoBlock = AB;
            this.installedCallback = BB;
        }

        protected override bool I(object I)
        {
            try
            {
                // A null or empty list fails at once, calling UE(false) without LC(100).
                if (this.packages == null || this.packages.Count == 0)
                {
                    RC = AKK.IllIllIllIllII;
                    this.UE(this.RC == AKK.IllIllIllIllIl);
                    return false;
                }

                Trace.WriteLine(SUJ.I(BUJ.I(1221), this.packages.Count));
                int progress = 0;
                this.RC = AKK.IllIllIllIllIl;
                foreach (QMC item in this.packages)
                {
                    // Each item must be a TSJ; any other QMC throws here, and the catch turns that
                    // into failure after earlier packages have already been processed.
                    TSJ package = (TSJ)item;
                    // Cancellation is read only between packages, so the package in progress
                    // always finishes; RC then becomes AKK.IllIllIllIIlIl and the task returns
                    // false.
                    if (this.cancelled)
                    {
                        RC = AKK.IllIllIllIIlIl;
                        break;
                    }
                    this.NotifyPackageStarted(package);

                    this.IncreaseProgress(ref progress);
                    Trace.WriteLine(MUJ.I(BUJ.I(1280), progress.ToString(), BUJ.I(1327), package.DisplayName));
                    // Each package goes to the QSJ alone, in a one-element array, with false as
                    // the second argument; a false result reaches the callback but does not change
                    // RC.
                    bool succeeded = this.owner.appManager.I(new TSJ[] { package }, false);
                    Trace.WriteLine(FUJ.I(BUJ.I(1348), succeeded ? BUJ.I(1407) : BUJ.I(1422)));
                    // A fixed 2.5-second pause follows every package, before the finished
                    // callback.
                    Thread.Sleep(2500);
                    this.NotifyPackageFinished(package, succeeded);
                    this.IncreaseProgress(ref progress);
                }

                Trace.WriteLine(BUJ.I(1435));
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(FUJ.I(BUJ.I(1478), ex.Message));
                RC = AKK.IllIllIllIllII;
            }
            LC(100);
            this.UE(this.RC == AKK.IllIllIllIllIl);
            return this.RC == AKK.IllIllIllIllIl;
        }

        /// <summary>
        /// Two steps per package: with 3 packages, integer division of progress*100 by 6 gives 16,
        /// 33, 50, 66, 83, 100.
        /// </summary>
        private void IncreaseProgress(ref int progress)
        {
            progress = progress + 1;
            LC(progress * 100 / (this.packages.Count * 2));
        }

        public override void AB()
        {
            // Unlike ScanAppTask, cancelling does not call appManager.I; it only sets the flag
            // read at the top of each package.
            this.cancelled = true;
            base.AB();
        }

        private void NotifyPackageStarted(TSJ package)
        {
            // Exceptions from the callback are written to Trace and swallowed, so one failing
            // handler does not stop the loop.
            try
            {
                if (this.packageInfoBlock != null)
                {
                    this.packageInfoBlock(package);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(FUJ.I(BUJ.I(1519), ex.Message));
            }
        }

        private void NotifyPackageFinished(TSJ package, bool succeeded)
        {
            try
            {
                if (this.installedCallback != null)
                {
                    // The UMC carries AKK.IllIllIllIllIl or AKK.IllIllIllIllII depending on that
                    // package's result.
                    UMC result = new UMC(package, succeeded ? AKK.IllIllIllIllIl : AKK.IllIllIllIllII);
                    this.installedCallback(this, result);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(FUJ.I(BUJ.I(1519), ex.Message));
            }
        }
    }
}
