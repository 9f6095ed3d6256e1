using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace A
{
    /// <summary>
    /// Holds the lists that ISJ fills: i gets the main list, l the second list, and k the count
    /// that ends the retry loop.
    /// </summary>
    internal class HSJ : RMC, IDisposable
    {
        private CNF device;
        internal List<QMC> i;
        internal QSJ j;
        internal int k;
        internal List<QMC> l;

        public HSJ(CNF I)
        {
            device = I;
            i = new List<QMC>();
            j = new QSJ(I.PC);
            l = new List<QMC>();
        }
        /// <summary>
        /// 运行CydiaHttp
        /// </summary>
        public MMK I(int I, SMC Z, SMC AB, BKK BB, object CB)
        {
            ISJ request = new ISJ(this, I, Z, AB, BB, CB);
            bool started = request.FB(false);
            return request;
        }
        /// <summary>
        /// 去安装，卸载，更新插件
        /// </summary>
        public MMK Z(List<QMC> I, SMC Z, TMC AB, BKK BB, object CB)
        {
            JSJ request = new JSJ(this, I, Z, AB, BB, CB);
            bool started = request.FB(false);
            return request;
        }
        /// <summary>
        /// 实现 System.IDisposable
        /// </summary>
        public void Dispose()
        {
            // i is cleared before it is replaced, so a list obtained earlier from AB is emptied
            // too; l is left as is.
            if (j != null)
            {
                j = QUJ.I;
            }
            i.Clear();
            i = RUJ.I;
        }

        public List<QMC> AB
        {
            get { return i; }
        }

        public int BB
        {
            get { return k; }
            set { k = value; }
        }

        public List<QMC> CB
        {
            get { return l; }
        }
    }

    internal class ISJ : MTJ
    {
        private HSJ owner;
        private SMC packageInfoBlock;
        private SMC packageListCompleteBlock;
        private int timeoutSeconds;
        private bool cancelled;

        public ISJ(HSJ I, int Z, SMC AB, SMC BB, BKK CB, object DB)
            : base(CB, DB)
        {
            this.owner = I;
            this.packageInfoBlock = AB;
            this.packageListCompleteBlock = BB;
            this.timeoutSeconds = Z;
        }

        public override void AB()
        {
            // cancelled is set before j is asked to stop, so the retry loop sees it once the
            // pending call returns.
            this.cancelled = true;
            if (this.owner.j != null)
            {
                bool stopped = this.owner.j.I();
            }

            base.AB();
        }

        protected override bool I(object I)
        {
            try
            {
                this.cancelled = false;
                RC = AKK.IllIllIllIllIl;
                // Owner lists are cleared first and filled only after the loop, so readers see
                // empty lists for the whole run, and still empty ones after an exception.
                this.owner.i.Clear();
                Trace.WriteLine(BUJ.I(1061));
                List<TSJ> packages = new List<TSJ>();
                List<TSJ> otherPackages = new List<TSJ>();
                this.owner.l.Clear();
                this.owner.k = 0;
                int attempts = 0;
                // Up to 6 calls, with 300 ms between them: the loop breaks once attempts exceeds
                // 5, so sleeping adds 1500 ms at most. Running out is not an error; RC stays
                // success and the lists may be empty. Each call replaces both lists, so only the
                // last call's results are kept.
                while (this.owner.k == 0 && !this.cancelled)
                {
                    Trace.Flush();
                    packages = this.owner.j.I(ref this.owner.k, ref otherPackages, this.timeoutSeconds, this.packageInfoBlock, this.packageListCompleteBlock, this);
                    attempts++;
                    Trace.WriteLine(FUJ.I(BUJ.I(1096), attempts.ToString()));
                    if (this.owner.k == 0)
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
                foreach (TSJ package in packages)
                {
                    this.owner.i.Add(package);
                }
                foreach (TSJ otherPackage in otherPackages)
                {
                    this.owner.l.Add(otherPackage);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(FUJ.I(BUJ.I(1160), ex.Message));
                Trace.WriteLine(ex.StackTrace);
                RC = AKK.IllIllIllIllII;
            }

            LC(100);
            this.UE(this.RC == AKK.IllIllIllIllIl);
            return this.RC == AKK.IllIllIllIllIl;
        }
    }

    internal class JSJ : MTJ
    {
        private HSJ owner;
        private List<QMC> packages;
        private SMC packageInfoBlock;
        private TMC installedCallback;
        private bool cancelled;

        public JSJ(HSJ I, List<QMC> Z, SMC AB, TMC BB, BKK CB, object DB)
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
                // An empty or null list fails at once, without the final LC(100).
                if (this.packages == null || this.packages.Count == 0)
                {
                    RC = AKK.IllIllIllIllII;
                    this.UE(this.RC == AKK.IllIllIllIllIl);
                    return false;
                }

                Trace.WriteLine(SUJ.I(BUJ.I(1221), this.packages.Count));
                int progress = 0;
                this.RC = AKK.IllIllIllIllIl;
                // Packages run one at a time. A failed package neither stops the rest nor changes
                // RC, so its outcome reaches callers only through installedCallback.
                foreach (QMC item in this.packages)
                {
                    // A QMC that is not a TSJ throws here, which ends the loop with RC set to
                    // failure.
                    TSJ package = (TSJ)item;
                    // cancelled is never reset, so after AB this object skips every package in any
                    // later run.
                    if (this.cancelled)
                    {
                        RC = AKK.IllIllIllIIlIl;
                        break;
                    }
                    this.NotifyPackageStarted(package);

                    this.IncreaseProgress(ref progress);
                    Trace.WriteLine(MUJ.I(BUJ.I(1280), progress.ToString(), BUJ.I(1327), package.DisplayName));
                    bool succeeded = this.owner.j.I(new TSJ[] { package }, false);
                    Trace.WriteLine(FUJ.I(BUJ.I(1348), succeeded ? BUJ.I(1407) : BUJ.I(1422)));
                    // Each package adds 2.5 s after its call before the finished callback fires.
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
        /// Two steps per package: with 3 packages, integer division gives LC the values 16, 33, 50,
        /// 66, 83, 100.
        /// </summary>
        private void IncreaseProgress(ref int progress)
        {
            progress = progress + 1;
            LC(progress * 100 / (this.packages.Count * 2));
        }

        public override void AB()
        {
            this.cancelled = true;
            base.AB();
        }

        private void NotifyPackageStarted(TSJ package)
        {
            // Callback exceptions are logged and swallowed, so one failing handler cannot stop the
            // remaining packages.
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
