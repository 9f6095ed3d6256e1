using A;
using System;


namespace A
{
    /// <summary>
    /// Scans and deletes thumbnail leftovers under the thumbnail folder.
    /// </summary>
    internal class UYX
	{
        private const string ThumbnailFolder = "/DCIM/.THMB";
        private JVL device;
        private RVL fileService;
        private bool cancelled;
        public UYX(JVL targetDevice)
        {
            device = targetDevice;
            cancelled = false;
        }
        public bool I()
        {
            cancelled = true;
            bool hasService = fileService != null;
            if (hasService)
            {
                KGX.I(fileService, true);
            }
            return true;
        }
        public NEX I(LEX progress, AMW cleanedHandler, TMW currentHandler)
        {
            cancelled = false;
            fileService = this.device.I;
            KGX.I(fileService, false);
            NEX found = new NEX();
            try
            {
                progress.HQ(30);
                found.Clear();
                found = KGX.I(fileService, HEX.I(23189), ZALRELIN.Device.RubbishFileType.Thumbnail, cleanedHandler, currentHandler, string.Empty);
                progress.HQ(100);
                progress.YQ = PRN.I;
            }
            catch (Exception ex)
            {
                JKN.I(EEX.I(HEX.I(23212), ex.Message), MKN.DL);
                progress.YQ = PRN.DL;
                found.Clear();
            }
            // This fixed pause runs after every scan, including failed ones, before cancellation
            // is checked.
            System.Threading.Thread.Sleep(1000);
            bool wasCancelled = cancelled;
            if (wasCancelled)
            {
                progress.YQ = PRN.IV;
            }
            return found;
        }


        public bool I(NEX items, LEX progress, AMW cleanedHandler, TMW currentHandler)
        {
            bool succeeded = false;
            fileService = device.I;
            cancelled = false;
            KGX.I(fileService, false);
            bool empty = items.Count <= 0;
            bool result;
            if (empty)
            {
                result = true;
            }
            else
            {
                try
                {
                    // Progress moves by 1 after every itemsPerStep deletions and is capped at 98
                    // until the end; with fewer than 100 items itemsPerStep is 0, so it moves by 1
                    // after every item.
                    int itemsPerStep = items.Count / 100;
                    int counter = 0;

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
                        counter++;

                        bool deleted = fileService.QL(info.DL);
                        if (deleted)
                        {
                            succeeded = true;
                        }
                        bool notify = deleted && cleanedHandler != null;
                        if (notify)
                        {
                            cleanedHandler(this, (EMW)info);
                        }
                        bool stepReached = counter >= itemsPerStep;
                        if (stepReached)
                        {
                            counter = 0;
                            bool canStep = progress.EQ < 98;
                            if (canStep)
                            {
                                progress.HQ(progress.EQ + 1);
                            }
                        }
                    }


                    progress.HQ(100);
                    bool wasCancelled = cancelled;
                    if (wasCancelled)
                    {
                        progress.YQ = PRN.IV;
                        // A cancelled run is reported as successful, and the database refresh is
                        // skipped.
                        succeeded = true;
                    }
                    else
                    {
                        if (succeeded)
                        {
                            try
                            {
                                // The refresh and commit only run after an uncancelled run; errors
                                // from them are ignored.
                                fileService.BL(HEX.I(23189));
                                fileService.SL(HEX.I(23189));
                            }
                            catch
                            {
                            }
                            progress.YQ = PRN.I;
                        }
                        else
                        {
                            progress.YQ = PRN.DL;
                        }
                    }
                }
                catch (Exception ex)
                {
                    JKN.I(EEX.I(HEX.I(23279), ex.Message), MKN.DL);
                    progress.YQ = PRN.DL;
                    succeeded = false;
                }
                result = succeeded;
            }
            return result;
        }
    }
}
