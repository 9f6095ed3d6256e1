/*
 * Declares a progress callback interface with percentage, error and result members, and two static
 * fields, one TQK and one byte array, that start null.
 */
using System.Security.Cryptography;
using ZALRELIN;
using VFSLibrary;

namespace A
{
    public interface ISEProgress
    {
        void OnSEProgress(int percent);
        int SEErrorCode { get; set; }
        string SEErrorText { get; set; }
        IHK SESyncResult { get; set; }
        int SEProgressPercentage { get; }
    }

    internal sealed class XTJ
    {
        internal static TQK I;
    }

    internal sealed class YTJ
    {
        internal static byte[] I;
    }
}
