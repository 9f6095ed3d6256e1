/*
 * Wraps single operations in static methods: adding a TimeSpan to a DateTime, comparing Guids,
 * joining strings, allocating arrays, reading an array's length as nuint, and casting an object to
 * a given type. The other classes are static fields that hold shared instances of various types
 * and start out null. No method here calls another. None keeps state beyond its field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using ZALRELIN;
using VFSLibrary;
using 系统提供工具;
using System.Data.SQLite;
using System.Data;
using System.IO;

namespace A
{
    internal sealed class XVJ
    {
        /// <summary>
        /// Throws ArgumentOutOfRangeException when the sum falls outside the DateTime range. The
        /// result keeps the Kind of the first argument.
        /// </summary>
        internal static DateTime I(DateTime I, TimeSpan Z)
        {
            return I + Z;
        }
    }

    internal sealed class YVJ
    {
        /// <summary>
        /// A negative length throws OverflowException, and zero gives an empty array. JVJ.I follows
        /// the same rule.
        /// </summary>
        internal static char[] I(int I)
        {
            return new char[I];
        }
    }

    internal sealed class ZVJ
    {
        internal static MTJ I;
    }

    internal sealed class NVJ
    {
        /// <summary>
        /// Throws NullReferenceException on a null array. The int length is widened to an unsigned
        /// native size, and WVJ.I does the same for DataRow arrays.
        /// </summary>
        internal static nuint I(System.Drawing.Imaging.ImageCodecInfo[] I)
        {
            return (nuint)I.Length;
        }
    }

    internal sealed class OVJ
    {
        internal static WWF I;
    }

    internal sealed class PVJ
    {
        /// <summary>
        /// Direct cast: a non-null object of another type throws InvalidCastException, where RVJ.I
        /// returns null for the same input. Both return null for null.
        /// </summary>
        internal static BWF I(object I)
        {
            return (BWF)I;
        }
    }

    internal sealed class QVJ
    {
        internal static System.Drawing.Image I;
    }

    internal sealed class RVJ
    {
        internal static BWF I(object I)
        {
            return I as BWF;
        }
    }

    internal sealed class SVJ
    {
        internal static NYF I(object I)
        {
            return (NYF)I;
        }
    }

    internal sealed class TVJ
    {
        internal static AGK I(object I)
        {
            return (AGK)I;
        }
    }

    internal sealed class UVJ
    {
        internal static ZALRELIN.Device.SyncCompletedHandler I(object I)
        {
            return (ZALRELIN.Device.SyncCompletedHandler)I;
        }
    }

    internal sealed class VVJ
    {
        internal static DataRow[] I;
    }

    internal sealed class WVJ
    {
        internal static nuint I(DataRow[] I)
        {
            return (nuint)I.Length;
        }
    }

    internal sealed class AWJ
    {
        internal static PTJ I;
    }

    internal sealed class HVJ
    {
        internal static NTJ I(object I)
        {
            return (NTJ)I;
        }
    }

    internal sealed class LVJ
    {
        internal static TPC I;
    }

    internal sealed class IVJ
    {
        internal static QTJ I(object I)
        {
            return (QTJ)I;
        }
    }

    internal sealed class BWJ
    {
        internal static Dictionary<ZALRELIN.Device.RubbishFileType, ZGK> I;
    }

    internal sealed class MVJ
    {
        /// <summary>
        /// Guid equality compares the full value, so two Guids built separately from the same bytes
        /// are equal.
        /// </summary>
        internal static bool I(Guid I, Guid Z)
        {
            return I == Z;
        }
    }

    internal sealed class CWJ
    {
        internal static MemoryStream I;
    }

    internal sealed class EVJ
    {
        internal static string[] I;
    }

    internal sealed class JVJ
    {
        internal static System.Data.SQLite.SQLiteParameter[] I(int I)
        {
            return new System.Data.SQLite.SQLiteParameter[I];
        }
    }

    internal sealed class GVJ
    {
        internal static System.Data.SQLite.SQLiteConnection I;
    }

    internal sealed class KVJ
    {
        /// <summary>
        /// string.Concat treats null elements as empty, so an array of nulls yields String.Empty. A
        /// null array throws ArgumentNullException.
        /// </summary>
        internal static string I(string[] I)
        {
            return string.Concat(I);
        }
    }
}
