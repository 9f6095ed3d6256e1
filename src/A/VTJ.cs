/*
 * Provides one-line static helpers for string joining and comparison, array allocation, length
 * reads as nuint, direct and null-returning casts, and resetting and ordering DateTime values. It
 * also holds static fields of shared instances that start null. EUJ.I's ordinal equality is the
 * test PTJ.I uses to match item paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN;
using VFSLibrary;

using 系统提供工具;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime;

namespace A
{
    internal sealed class AUJ
    {
        /// <summary>
        /// Null operands act as empty strings, so the result is never null. GUJ.I and HUJ.I follow
        /// the same rule for three and four parts.
        /// </summary>
        internal static string I(string I, string Z)
        {
            return I + Z;
        }
    }

    internal sealed class BUJ
    {
        internal static nuint I(string[] I)
        {
            return (nuint)I.Length;
        }
    }

    internal sealed class CUJ
    {
        /// <summary>
        /// Ordinal, case-sensitive comparison in which two nulls count as equal. EUJ.I is its exact
        /// negation.
        /// </summary>
        internal static bool I(string I, string Z)
        {
            return I != Z;
        }
    }

    internal sealed class DUJ
    {
        internal static string I;
    }

    internal sealed class EUJ
    {
        internal static bool I(string I, string Z)
        {
            return I == Z;
        }
    }

    internal sealed class FUJ
    {
        internal static OPC I;
    }

    internal sealed class GUJ
    {
        internal static string I(string I, string Z, string AB)
        {
            return I + Z + AB;
        }
    }

    internal sealed class HUJ
    {
        internal static string I(string I, string Z, string AB, string BB)
        {
            return I + Z + AB + BB;
        }
    }

    internal sealed class IUJ
    {
        internal static nuint I(byte[] I)
        {
            return (nuint)I.Length;
        }
    }

    internal sealed class JUJ
    {
        internal static nuint I(FSJ[] I)
        {
            return (nuint)I.Length;
        }
    }

    internal sealed class KUJ
    {
        /// <summary>
        /// IntPtr and nint are the same type, so this is a plain integer comparison of the two
        /// values.
        /// </summary>
        internal static bool I(IntPtr I, nint Z)
        {
            return I != Z;
        }
    }

    internal sealed class LUJ
    {
        internal static LSJ I;
    }

    internal sealed class MUJ
    {
        internal static List<BPC> I;
    }

    internal sealed class NUJ
    {
        /// <summary>
        /// Each object is turned into text with ToString, and a null argument adds nothing. XUJ.I
        /// does the same for three objects.
        /// </summary>
        internal static string I(object I, object Z)
        {
            return string.Concat(I, Z);
        }
    }

    internal sealed class OUJ
    {
        internal static OSJ I(object I)
        {
            return (OSJ)I;
        }
    }

    internal sealed class PUJ
    {
        internal static OSJ[] I(int I)
        {
            return new OSJ[I];
        }
    }

    internal sealed class QUJ
    {
        internal static ISEProgress I;
    }

    internal sealed class RUJ
    {
        internal static object I;
    }

    internal sealed class SUJ
    {
        internal static ZVF I;
    }

    internal sealed class TUJ
    {
        internal static string[] I(int I)
        {
            return new string[I];
        }
    }

    internal sealed class UUJ
    {
        /// <summary>
        /// Returns null, not an exception, when the object is not a string. VUJ.I and WUJ.I behave
        /// the same way, while YUJ.I throws InvalidCastException for a mismatched type.
        /// </summary>
        internal static string I(object I)
        {
            return I as string;
        }
    }

    internal sealed class VUJ
    {
        internal static RQK I(object I)
        {
            return I as RQK;
        }
    }

    internal sealed class WUJ
    {
        internal static TQK I(object I)
        {
            return I as TQK;
        }
    }

    internal sealed class XUJ
    {
        internal static string I(object I, object Z, object AB)
        {
            return string.Concat(I, Z, AB);
        }
    }

    internal sealed class YUJ
    {
        internal static RQK I(object I)
        {
            return (RQK)I;
        }
    }

    internal sealed class ZTJ
    {
        internal static byte[] I(int I)
        {
            return new byte[I];
        }
    }

    internal sealed class ZUJ
    {
        /// <summary>
        /// Yields null for null and for any object that does not implement IDisposable.
        /// </summary>
        internal static IDisposable I(object I)
        {
            return I as IDisposable;
        }
    }

    internal sealed class AVJ
    {
        internal static Bitmap I;
    }

    internal sealed class BVJ
    {
        internal static void I(ref DateTime I)
        {
            // Resets the caller's variable in place to default(DateTime), which equals
            // DateTime.MinValue with Kind Unspecified.
            I = default(DateTime);
        }
    }

    internal sealed class CVJ
    {
        /// <summary>
        /// Compares Ticks only and ignores Kind, so a Utc value and a Local value with equal ticks
        /// compare as equal. FVJ.I applies the same rule for less-than-or-equal.
        /// </summary>
        internal static bool I(DateTime I, DateTime Z)
        {
            return I > Z;
        }
    }

    internal sealed class DVJ
    {
        internal static nuint I(OSJ[] I)
        {
            return (nuint)I.Length;
        }
    }

    internal sealed class FVJ
    {
        internal static bool I(DateTime I, DateTime Z)
        {
            return I <= Z;
        }
    }
}
