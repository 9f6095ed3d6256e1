using System.Security.Cryptography;
using ZALRELIN;
using VFSLibrary;

namespace A
{
    public interface GTJ
    {
        void QD(int I);
        int RD { get; set; }
        string TD { get; set; }
        IHK UD { get; set; }
        int VD { get; }
    }

    /// <summary>
    /// Shared static slot; every user of it sees the same value.
    /// </summary>
    internal sealed class XTJ
    {
        internal static TQK I;
    }

    /// <summary>
    /// Shared static byte buffer, null until something assigns it.
    /// </summary>
    internal sealed class YTJ
    {
        internal static byte[] I;
    }
}
