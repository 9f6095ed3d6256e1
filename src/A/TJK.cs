using System.Collections.Generic;
using ZALRELIN;
using System.Diagnostics;

using VFSLibrary;
namespace A
{
    public class OTJ
    {
        public int fd;
        public long I = 0;
        public OTJ()
        {
            // Both fields start at zero so an untouched result reads as nothing affected.
            I = 0L;
            fd = 0;
        }

    }

    public interface GSJ
    {
        ISJ I { get; }
        PPC Z { get; }
        GPC AB { get; }
        CPC BB { get; }

    }

    public enum PSJ
    {
        I,
        Z,
        AB,
        BB,
    }

    public enum QSJ
    {
        I,
        Z,
    }

    /// <summary>
    /// Values are fixed negative numbers; keep them unchanged wherever they are compared with
    /// stored or returned codes.
    /// </summary>
    internal enum ZRJ
    {
        I = 0,
        Z = -2,
        AB = -19,
        BB = -20,
        CB = -31,
        DB = -32,
        EB = -35,
        FB = -36,
        GB = -37,
    }

    public delegate int HSJ(string BackupFilepath);

    public enum JSJ
    {
        I,
        Z,
        AB,
    }
    public interface ISJ
    {
        AGK I(ZALRELIN.Device.SyncCompletedHandler I, string Z);
        AGK I(ZALRELIN.Device.SyncCompletedHandler I, string Z, HSJ AB, string[] BB, object CB, bool DB = true, bool EB = true);
        ITK Z(ZALRELIN.Device.SyncCompletedHandler I, string Z, bool AB, string[] BB, object CB);
        AGK AB(ZALRELIN.Device.SyncCompletedHandler I, string Z, string AB);
        int BB(ZALRELIN.Device.SyncCompletedHandler I, object Z);
        bool CB(string I);
        void DB();
        string EB(JSJ I);
    }

    internal delegate void TSJ(long size, BWF.AWF photo);

    internal delegate void USJ(BWF.AWF photo);

    public class PTJ : List<TPC>, SPC
    {
        /// <summary>
        /// Hidden from the debugger view; the public properties expose the same values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long totalFileSize;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int totalCounts;

        private int selectedCount;

        private long selectedSize;

        private ZALRELIN.Device.AppIgnoreType ignoreType;

        public long TotalFileSize
        {
            get
            {
                return totalFileSize;
            }
            set
            {
                totalFileSize = value;
            }
        }

        public int TotalCounts
        {
            get
            {
                return totalCounts;
            }
            set
            {
                totalCounts = value;
            }
        }

        public int SelectedCount
        {
            get
            {
                return selectedCount;
            }
            set
            {
                selectedCount = value;
            }
        }

        public long SelectedSize
        {
            get
            {
                return selectedSize;
            }
            set
            {
                selectedSize = value;
            }
        }

        /// <summary>
        /// Returns the first item whose AB equals the given string by ordinal equality, or null
        /// when none matches or the list is empty.
        /// </summary>
        public TPC I(string I)
        {
            foreach (TPC current in this)
            {
                if (EUJ.I(current.AB, I))
                {
                    TPC result = current;
                    return result;
                }
            }

            return null;
        }

        public ZALRELIN.Device.AppIgnoreType Z
        {
            get
            {
                return ignoreType;
            }
            set
            {
                ignoreType = value;
            }
        }
    }

    public class QTJ : TPC
    {
        private string name;

        private long size;

        private string path;

        private ZALRELIN.Device.RubbishFileType fileType;

        private ZALRELIN.Device.AppIgnoreType ignoreType;

        public string I
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public long Z
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        public string AB
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        public ZALRELIN.Device.RubbishFileType BB
        {
            get
            {
                return fileType;
            }
            set
            {
                fileType = value;
            }
        }

        public ZALRELIN.Device.AppIgnoreType CB
        {
            get
            {
                return ignoreType;
            }
            set
            {
                ignoreType = value;
            }
        }

        public QTJ()
        {
            // Starts with empty strings rather than null, so string comparisons on a fresh item do
            // not meet null.
            path = string.Empty;
            size = 0L;
            name = string.Empty;
            fileType = ZALRELIN.Device.RubbishFileType.PUZZLE_GAME;
            ignoreType = ZALRELIN.Device.AppIgnoreType.NONE_IGNORE;
        }
    }

    internal class NTJ : OSJ, RPC, BPC
    {
        private long totalSize;

        private int totalCount;

        private XYE context;

        private MTJ owner;

        private long selectedSize;

        private int selectedCount;

        private PTJ documentFiles;

        private PTJ cacheFiles;

        private PTJ businessDataFiles;

        public long I
        {
            get
            {
                // Recomputed from the three lists on every read, so whatever the setter stores is
                // overwritten on the next get; assigning here has no lasting effect.
                this.totalSize = this.documentFiles.TotalFileSize + this.cacheFiles.TotalFileSize + this.businessDataFiles.TotalFileSize;
                return this.totalSize;
            }
            set
            {
                this.totalSize = value;
            }
        }

        public int Z
        {
            get
            {
                // Sum of the three lists' counts, recomputed on each read; the setter value does
                // not survive the next get.
                this.totalCount = this.documentFiles.TotalCounts + this.cacheFiles.TotalCounts + this.businessDataFiles.TotalCounts;
                return this.totalCount;
            }
            set
            {
                this.totalCount = value;
            }
        }

        public long SelectedSize
        {
            get
            {
                // Selected size is always the sum over documents, cache and business data; for
                // example 10 + 20 + 30 bytes reads as 60.
                this.selectedSize = this.documentFiles.SelectedSize + this.cacheFiles.SelectedSize + this.businessDataFiles.SelectedSize;
                return this.selectedSize;
            }
            set
            {
                this.selectedSize = value;
            }
        }

        public int SelectedCount
        {
            get
            {
                // Like SelectedSize, derived from the three lists on each read, so the backing
                // field only caches the last sum.
                this.selectedCount = this.documentFiles.SelectedCount + this.cacheFiles.SelectedCount + this.businessDataFiles.SelectedCount;
                return this.selectedCount;
            }
            set
            {
                this.selectedCount = value;
            }
        }

        public void FB(PTJ I)
        {
            this.documentFiles = I;
        }

        public void GB(PTJ I)
        {
            this.cacheFiles = I;
        }

        public void HB(PTJ I)
        {
            this.businessDataFiles = I;
        }

        /// <summary>
        /// All three lists start empty and are never null, so the summing getters can always read
        /// them.
        /// </summary>
        public NTJ(MTJ I, XYE Z)
        {
            this.owner = I;
            this.context = Z;
            this.selectedCount = 0;
            this.selectedSize = 0L;
            this.documentFiles = new PTJ();
            this.cacheFiles = new PTJ();
            this.businessDataFiles = new PTJ();
        }

        public SPC AB
        {
            get
            {
                return this.documentFiles;
            }
        }

        public SPC BB
        {
            get
            {
                return this.cacheFiles;
            }
        }

        public SPC CB
        {
            get
            {
                return this.businessDataFiles;
            }
        }

        /// <summary>
        /// Sets the ignore type on the list(s) for the given rubbish kind and returns how many
        /// items changed state and their total size. Any other rubbish kind leaves every list
        /// untouched and returns zero.
        /// </summary>
        public OTJ FB(ZALRELIN.Device.AppRubbishType I, ZALRELIN.Device.AppIgnoreType Z)
        {
            OTJ result = new OTJ();
            switch (I)
            {
                case ZALRELIN.Device.AppRubbishType.SpaceCleanUp_DOCUMENTS:
                    this.documentFiles.Z = Z;
                    result = this.ApplyIgnoreType(this.documentFiles, Z);
                    break;
                case ZALRELIN.Device.AppRubbishType.SpaceCleanUp_CACHE:
                    this.cacheFiles.Z = Z;
                    result = this.ApplyIgnoreType(this.cacheFiles, Z);
                    break;
                case ZALRELIN.Device.AppRubbishType.SpaceCleanUp_BUSINESS_DATA:
                    this.businessDataFiles.Z = Z;
                    result = this.ApplyIgnoreType(this.businessDataFiles, Z);
                    break;
                // All three lists are updated and their results summed; for example 2 files of 5
                // bytes plus 1 file of 7 bytes gives fd 3 and I 17.
                case ZALRELIN.Device.AppRubbishType.ALL_APP_RUBBISH:
                    {
                        this.cacheFiles.Z = Z;
                        this.documentFiles.Z = Z;
                        this.businessDataFiles.Z = Z;
                        OTJ documentResult = this.ApplyIgnoreType(this.documentFiles, Z);
                        OTJ cacheResult = this.ApplyIgnoreType(this.cacheFiles, Z);
                        OTJ businessDataResult = this.ApplyIgnoreType(this.businessDataFiles, Z);
                        result.I = documentResult.I + cacheResult.I + businessDataResult.I;
                        result.fd = documentResult.fd + cacheResult.fd + businessDataResult.fd;
                        break;
                    }
            }

            return result;
        }


        /// <summary>
        /// Each call builds a fresh LSJ bound to this context and passes the owner and this object
        /// through.
        /// </summary>
        public bool DB(ZALRELIN.Device.AppRubbishType I)
        {
            LSJ cleaner = new LSJ(this.context);
            return cleaner.Z(this.owner, this, I);
        }

        public bool EB(ZALRELIN.Device.AppRubbishType I)
        {
            LSJ cleaner = new LSJ(this.context);
            return cleaner.I(this.owner, this, I);
        }

        /// <summary>
        /// Reapplies an ignore type to every item in one list and adjusts that list's selection
        /// totals by the items that change. An empty list is left as is and yields a zero result.
        /// </summary>
        private OTJ ApplyIgnoreType(PTJ I, ZALRELIN.Device.AppIgnoreType Z)
        {
            OTJ result = new OTJ();
            if (I.Count > 0)
            {
                foreach (TPC current in I)
                {
                    // Every item in these lists is assumed to be a QTJ; any other TPC makes the
                    // cast throw.
                    QTJ file = IVJ.I(current);
                    // Items already at the requested type, and items marked IGNORE_KEY_ONLY, are
                    // neither counted nor re-totalled.
                    if (file.CB != Z && file.CB != ZALRELIN.Device.AppIgnoreType.IGNORE_KEY_ONLY)
                    {
                        if (Z != ZALRELIN.Device.AppIgnoreType.IGNORE_ALL)
                        {
                            I.SelectedSize += file.Z;
                            I.SelectedCount += 1;
                        }
                        else
                        {
                            // The clamps below hold the totals at zero.
                            I.SelectedSize -= file.Z;
                            I.SelectedCount -= 1;
                            if (I.SelectedSize < 0L)
                            {
                                I.SelectedSize = 0L;
                            }

                            if (I.SelectedCount < 0)
                            {
                                I.SelectedCount = 0;
                            }
                        }

                        result.fd++;
                        result.I += file.Z;
                    }
                    // An IGNORE_KEY_ONLY mark stays whatever the new type is.
                    if (file.CB != ZALRELIN.Device.AppIgnoreType.IGNORE_KEY_ONLY)
                    {
                        file.CB = Z;
                    }
                }
            }

            return result;
        }
    }
}
