using A;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;


namespace A
{
	/// <summary>
	/// Deletes media leftovers on the device and then refreshes the device's media database.
	/// </summary>
	internal class FYX
    {
        public static string dg = HEX.I(22196);
        public static string Z = HEX.I(22768);
        private JVL device;
        private string cacheDirectory;
        private NEX items;
        private bool cancelled;
        private RVL fileService;
        public FYX(JVL targetDevice)
        {
            this.device = targetDevice;
            this.items = new NEX();
            this.cancelled = false;
            // The per-device cache folder is created at construction; its parent is created first.
            this.cacheDirectory = WKX.I(DYX.Z(), HEX.I(14880), this.device.I, HEX.I(22173));
            bool missing = !System.IO.Directory.Exists(this.cacheDirectory);
            if (missing)
            {
                string parent = System.IO.Path.GetDirectoryName(this.cacheDirectory);
                System.IO.DirectoryInfo parentInfo = System.IO.Directory.CreateDirectory(parent);
                System.IO.DirectoryInfo directoryInfo = System.IO.Directory.CreateDirectory(this.cacheDirectory);
            }
        }
        /// <summary>
        /// Sets the flag checked between items and tells the file service to stop; the item already
        /// in progress still finishes.
        /// </summary>
        public bool I()
        {
            cancelled = true;
            if (fileService != null)
            {
                KGX.I(fileService, true);
            }
            return true;
        }
        
        public bool I(NEX items, LEX progress, AMW cleanedHandler, TMW currentHandler)
        {
            JKN.I(HEX.I(21538), MKN.DL);
            bool succeeded = false;
            bool deleted = false;
            cancelled = false;
            if (fileService == null)
            {
                // The service is kept after the first run, so a later cancel can reach it.
                fileService = device.I;
            }
            KGX.I(fileService, cancelled);
            try
            {
                bool hasItems = items.Count > 0;
                if (hasItems)
                {
                    // Progress goes from 30 toward 100 in equal steps; with 3 items the step is
                    // 23, giving 53, 76 and 99. With more than 70 items the step is 0 and progress
                    // stays at 30 until the end.
                    int step = 70 / items.Count;
                    int percent = 30;
                    foreach (var item in items)
                    {
                        IEX info = QFX.I(item);

                        if (currentHandler != null)
                        {
                            currentHandler(string.Empty, (EMW)info);
                        }
                        bool stop = cancelled;
                        if (stop)
                        {
                            break;
                        }
                        bool hasPath = !string.IsNullOrEmpty(info.DL);
                        deleted = false;
                        if (hasPath)
                        {
                            deleted = fileService.QL(info.DL);
                            if (deleted)
                            {
                                // Stays true after the first deletion succeeds, so one success
                                // makes the whole run count as successful.
                                succeeded = true;
                            }
                        }
                        bool notify = deleted && cleanedHandler != null;
                        if (notify)
                        {
                            cleanedHandler(this, (EMW)info);
                        }
                        bool canStep = percent + step < 100;
                        if (canStep)
                        {
                            percent += step;
                        }
                        progress.HQ(percent);
                    }
                    try
                    {
                        fileService.BL(HEX.I(21118));
                        JKN.I(HEX.I(21613), MKN.DL);
                        fileService.SL(HEX.I(21118));
                        JKN.I(HEX.I(21690), MKN.DL);
                        // Devices with a major version below 8 also get a second refresh.
                        bool olderSystem = device.I.I.Major < 8;
                        if (olderSystem)
                        {
                            fileService.BL(HEX.I(21767));
                            JKN.I(HEX.I(21816), MKN.DL);
                        }
                    }
                    catch (Exception ex)
                    {
                        JKN.I(EEX.I(HEX.I(21915), ex.Message), MKN.DL);
                    }
                }
                else
                {
                    // An empty list counts as a failure.
                    succeeded = false;
                }
                progress.HQ(100);
            }
            catch (Exception ex)
            {
                JKN.I(EEX.I(HEX.I(22000), ex.Message), MKN.DL);
                succeeded = false;
            }
            bool wasCancelled = cancelled;
            if (wasCancelled)
            {
                progress.YQ = PRN.IV;
            }
            else
            {
                if (succeeded)
                {
                    progress.YQ = PRN.I;
                }
                else
                {
                    progress.YQ = PRN.DL;
                }
            }
            return succeeded;
        }
        

        /// <summary>
        /// Runs the query on the database file with tick-based dates; the database is disposed even
        /// when the query throws, and the error is logged and rethrown.
        /// </summary>
        public static DataTable I(string databasePath, string query)
        {
            try
            {
                EKQ database = new EKQ(databasePath, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified);
                DataTable result;
                try
                {
                    result = database.I(query);
                }
                finally
                {
                    bool open = database != null;
                    if (open)
                    {
                        database.Dispose();
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                JKN.I(string.Format(HEX.I(22065), ex.ToString()), MKN.DL);
                throw ex;
            }
        }
        bool ContainsAny(List<string> keywords, string text)
        {
            bool found = false;
            try
            {
                foreach (string keyword in keywords)
                {
                    bool matches = text.ToLower().Contains(keyword.ToLower());
                    if (matches)
                    {
                        found = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                JKN.I(EEX.I(HEX.I(22132), ex.Message), MKN.DL);
                // An error counts as a match, so text that cannot be checked is treated as
                // containing a keyword.
                found = true;
            }
            return found;
        }
	}
}
