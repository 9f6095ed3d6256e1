namespace A
{
    using System;
    using System.Data.SQLite;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading;
    internal class RYX
    {
        private const string DownloadsDatabaseName = "downloads.28.sqlitedb";
        private JVL Device;
        private NEX scanResult;
        private RVL m_wDev;
        private string localDatabasePath;
        /// <summary>
        /// Set by the cancel method and cleared at the start of each scan or delete; both loops and
        /// final status checks read it.
        /// </summary>
        private bool cancelRequested;

        public RYX(JVL device)
        {
            this.Device = device;
            this.scanResult = new NEX();
            this.cancelRequested = false;
            // The working folder is built from the base folder DYX.Z() and this device's value I,
            // so each device gets its own local copy of the database.
            string path = WKX.I(DYX.Z(), HEX.I(14880), this.Device.I, HEX.I(14883));
            if (!Directory.Exists(path))
            {
                // The parent folder is created first, then the working folder itself. Nothing
                // happens when the folder already exists.
                string directoryName = System.IO.Path.GetDirectoryName(path);
                Directory.CreateDirectory(directoryName);
                Directory.CreateDirectory(path);
            }
            this.localDatabasePath = System.IO.Path.Combine(path, HEX.I(14135));
        }

        /// <summary>
        /// Sets the flag and passes true to KGX.I for the current handle. It always returns true,
        /// even when no scan or delete is running.
        /// </summary>
        public bool I()
        {
            this.cancelRequested = true;
            if (this.m_wDev != null)
            {
                KGX.I(this.m_wDev, true);
            }
            return true;
        }

        /// <summary>
        /// Scans the device and returns the found items. Progress reads 30 before the scan and 100
        /// after it. The status is Success, or Failed if the scan throws, in which case the
        /// previous result is returned, which was cleared at the start of this call.
        /// </summary>
        public NEX I(LEX progress, AMW onFound, TMW onProgress)
        {
            JKN.I(HEX.I(14047), MKN.CleanUp);
            this.cancelRequested = false;
            // The handle is fetched once from the device and then reused by later scans, deletes
            // and the database cleanup.
            if (this.m_wDev == null)
            {
                this.m_wDev = this.Device.I;
            }
            KGX.I(this.m_wDev, false);
            this.scanResult.Clear();
            try
            {
                progress.HQ(30);
                this.scanResult = KGX.I(this.m_wDev, HEX.I(14114), ZALRELIN.Device.RubbishFileType.DownloadsDatabase, onFound, onProgress, HEX.I(14135));
                progress.HQ(100);
                progress.YQ = PRN.Success;
            }
            catch (Exception exception)
            {
                JKN.I(EEX.I(HEX.I(14178), exception.Message), MKN.CleanUp);
                progress.YQ = PRN.Failed;
            }
            // The one-second pause comes before the cancel check, so a cancel that arrives during
            // the scan or the pause replaces Success or Failed with Cancelled.
            Thread.Sleep(1000);
            if (this.cancelRequested)
            {
                progress.YQ = PRN.Cancelled;
            }
            return this.scanResult;
        }

        /// <summary>
        /// Deletes each item through the device handle and returns true if at least one removal
        /// succeeded. A cancelled run also returns true.
        /// </summary>
        public bool I(NEX items, LEX progress, AMW onDeleted, TMW onProgress)
        {
            JKN.I(HEX.I(14237), MKN.CleanUp);
            bool deleted = false;
            this.cancelRequested = false;
            if (this.m_wDev == null)
            {
                this.m_wDev = this.Device.I;
            }
            // cancelRequested was just reset, so this always passes false here.
            KGX.I(this.m_wDev, this.cancelRequested);
            try
            {
                // An empty list returns false straight away, before the final progress and status
                // updates, so progress is left as it was.
                if (items.Count <= 0)
                {
                    return deleted;
                }
                // Progress for items uses 90 percent. For example, 3 items give a step of 30, so
                // progress goes 30, 60, 90 and the final update sets 100. With more than 90 items,
                // integer division gives a step of 0 and progress stays put until that final 100.
                int step = 90 / items.Count;
                int percent = 0;
                foreach (IEX current in items)
                {
                    if (onProgress != null)
                    {
                        // The item is reported before the cancel check, so the item being
                        // processed when a cancel arrives is still reported but is not removed.
                        onProgress(string.Empty, current);
                    }
                    if (this.cancelRequested)
                    {
                        break;
                    }
                    bool removed = this.m_wDev.QL(current.DL);
                    if (removed)
                    {
                        deleted = true;
                    }
                    if (removed && (onDeleted != null))
                    {
                        onDeleted(this, current);
                    }
                    // Progress is kept below 100 so that only the final update after the loop
                    // reaches 100.
                    if ((percent + step) < 100)
                    {
                        percent += step;
                        progress.HQ(percent);
                    }
                }
                // The database is cleaned only after a loop that was not cancelled, and it is
                // cleaned even when no removal succeeded.
                if (!this.cancelRequested)
                {
                    this.CleanDownloadsDatabase();
                }
            }
            catch (Exception exception)
            {
                JKN.I(EEX.I(HEX.I(14302), exception.Message), MKN.CleanUp);
                deleted = false;
            }
            progress.HQ(100);
            // Cancellation takes precedence: status becomes Cancelled and the method returns true
            // no matter what was removed.
            if (this.cancelRequested)
            {
                progress.YQ = PRN.Cancelled;
                deleted = true;
            }
            else if (deleted)
            {
                progress.YQ = PRN.Success;
            }
            else
            {
                progress.YQ = PRN.Failed;
            }
            return deleted;
        }

        /// <summary>
        /// Returns true on every path. Failures show up only in the log, so callers cannot detect a
        /// failed cleanup from the return value.
        /// </summary>
        private bool CleanDownloadsDatabase()
        {
            bool flag = true;
            // LFX.I supplies the starting connection. It is replaced when BEX.I opens the local
            // file and is passed to BEX.I for closing after the try block.
            SQLiteConnection connection = LFX.I;
            string remotePath = HEX.I(14353);
            try
            {
                KGX.I(this.m_wDev, HEX.I(14114), new string[] { HEX.I(14114) });
                KGX.Z(this.m_wDev, remotePath, this.localDatabasePath);
                // If the copy did not produce a local file, the method returns here. That skips
                // the close, the send back to the device and the local delete.
                if (!System.IO.File.Exists(this.localDatabasePath))
                {
                    return flag;
                }
                string sql = string.Empty;
                bool opened = BEX.I(this.localDatabasePath, out connection);
                if (opened)
                {
                    sql = HEX.I(14418);
                    // The seven statements run in this fixed order on the same connection.
                    BEX.LL(connection, sql);
                    sql = HEX.I(14453);
                    BEX.LL(connection, sql);
                    sql = HEX.I(14490);
                    BEX.LL(connection, sql);
                    sql = HEX.I(14531);
                    BEX.LL(connection, sql);
                    sql = HEX.I(14586);
                    BEX.LL(connection, sql);
                    sql = HEX.I(14639);
                    BEX.LL(connection, sql);
                    sql = HEX.I(14698);
                    BEX.LL(connection, sql);
                }
            }
            catch (Exception exception)
            {
                JKN.I(EEX.I(HEX.I(14761), exception.Message), MKN.CleanUp);
            }
            // These steps run even when the SQL step threw, so the file is closed and sent back
            // whether or not every statement succeeded. KGX.I takes the local and remote paths in
            // the opposite order to the KGX.Z call above.
            BEX.I(connection);
            KGX.I(this.m_wDev, this.localDatabasePath, remotePath);
            try
            {
                // Deleting the local copy is best effort. A failure is logged with the path, and
                // the method still returns true.
                System.IO.File.Delete(this.localDatabasePath);
            }
            catch (Exception exception2)
            {
                JKN.I(WKX.I(HEX.I(14812), this.localDatabasePath, HEX.I(14861), exception2.Message), MKN.CleanUp);
            }
            return flag;
        }
    }
}
