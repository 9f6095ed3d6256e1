/*
 * Declares the shared types of namespace A: event delegates, small enums, interfaces whose members
 * use the odd names as they stand, and many sealed classes that each hold one static field or wrap
 * one cast, comparison or concatenation. The holder classes share state across the whole process,
 * and none of them sets its field, so every value starts as null until other code assigns it. The
 * wrappers add nothing beyond the built-in operator or library call they contain, so their edge
 * cases are those of that operator or call.
 */
using CIV;
using ERV;
using JTV;
using LEC;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZALRELIN;
using ZALRELIN.Device;
using XFW;
using XMI;
using YMN;
using ZKF;
using ZMI;

namespace A
{
    internal delegate void PhotoEventHandler(CIV.FIV photo);

    /// <summary>
    /// With no explicit values, I, Z and DL get 0, 1 and 2; QYX.BL takes one of these.
    /// </summary>
    public enum BYX
    {
        I,
        Z,
        DL
    }

    /// <summary>
    /// User is 0 and System is 1, so a default AppUser value is User.
    /// </summary>
    public enum AppUser
    {
        User,
        System
    }

    /// <summary>
    /// The size is a long, so values above int.MaxValue fit.
    /// </summary>
    internal delegate void PhotoSizeEventHandler(long size, CIV.FIV photo);

    /// <summary>
    /// Members run 0 to 3 in the order written, so a default CleanType is AppNeed.
    /// </summary>
    public enum CleanType
    {
        AppNeed,
        AppCookie,
        AppCache,
        AppTmp
    }

    public interface LYX
    {
        QYX I { get; }
        HMW Z { get; }
        SMW DL { get; }
        BMW LL { get; }
    }

    public interface QYX
    {
        XJN I(SyncCompletedHandler I, string Z);
        /// <summary>
        /// QL and BL default to true, so a call that leaves them out passes true for both.
        /// </summary>
        XJN I(SyncCompletedHandler I, string Z, WYX DL, string[] LL, object WL, bool QL = true, bool BL = true);
        YMN.YMN Z(SyncCompletedHandler I, string Z, bool DL, string[] LL, object WL);
        XJN DL(SyncCompletedHandler I, string Z, string DL);
        int LL(SyncCompletedHandler I, object Z);
        bool WL(string I);
        void QL();
        string BL(BYX I);
    }

    public interface LEX
    {
        void HQ(int I);
        int ZQ { get; set; }
        string GQ { get; set; }
        PRN YQ { get; set; }
        int EQ { get; }
    }

    /// <summary>
    /// A method of this shape is what the DL parameter of the longer QYX.I overload expects.
    /// </summary>
    public delegate int WYX(string BackupFilepath);

    /// <summary>
    /// The field is static and unsynchronised, so every thread reads and writes the same single
    /// value.
    /// </summary>
    internal sealed class SharedString
    {
        internal static string Value;
    }

    internal sealed class SharedTmw
    {
        internal static TMW Value;
    }

    internal sealed class SharedNex
    {
        internal static NEX Value;
    }

    internal sealed class SharedMemoryStream
    {
        internal static MemoryStream Value;
    }

    internal sealed class SharedBytes
    {
        internal static byte[] Value;
    }

    internal sealed class CodecArrayLength
    {
        /// <summary>
        /// Length is never negative, so the cast to nuint keeps the value; a null array throws
        /// NullReferenceException.
        /// </summary>
        internal static nuint Of(ImageCodecInfo[] codecs) => (nuint)codecs.Length;
    }

    internal sealed class SharedRows
    {
        internal static DataRow[] Value;
    }

    internal sealed class SharedPex
    {
        internal static PEX Value;
    }

    internal sealed class SharedLex
    {
        internal static LEX Value;
    }

    internal sealed class RubbishTypeMap
    {
        internal static Dictionary<RubbishFileType, EIN> Value;
    }

    internal sealed class SharedSqliteConnection
    {
        internal static SQLiteConnection Value;
    }

    internal sealed class SharedEmw
    {
        internal static EMW Value;
    }

    internal sealed class SharedOyx
    {
        internal static OYX Value;
    }

    internal sealed class SharedQmwList
    {
        internal static List<QMW> Value;
    }

    internal sealed class SharedZrv
    {
        internal static ZRV Value;
    }

    internal sealed class SharedFrx
    {
        internal static FRX Value;
    }

    /// <summary>
    /// Each error member is named after its own number, so casting -19 gives Error19, and an int
    /// with no member still casts without error.
    /// </summary>
    internal enum DeviceResult
    {
        Success = 0,
        Error2 = -2,
        Error19 = -19,
        Error20 = -20,
        Error31 = -31,
        Error32 = -32,
        Error35 = -35,
        Error36 = -36,
        Error37 = -37
    }

    internal sealed class IexCast
    {
        /// <summary>
        /// A direct cast throws InvalidCastException when the object is of another type, unlike
        /// CivCast below.
        /// </summary>
        internal static IEX From(object value) => (IEX)value;
    }

    internal sealed class CivCast
    {
        /// <summary>
        /// "as" yields null instead of throwing when the type does not match.
        /// </summary>
        internal static CIV.CIV From(object value) => value as CIV.CIV;
    }

    internal sealed class SexCast
    {
        internal static SEX From(object value) => (SEX)value;
    }

    internal sealed class ErxCast
    {
        internal static ERX From(object value) => value as ERX;
    }

    internal sealed class AppItemInfoCast
    {
        internal static AppItemInfo From(object value) => (AppItemInfo)value;
    }

    internal sealed class DisposableCast
    {
        internal static IDisposable From(object value) => value as IDisposable;
    }

    internal sealed class SharedBitmap
    {
        internal static Bitmap Value;
    }

    internal sealed class SharedImage
    {
        internal static Image Value;
    }

    internal sealed class SharedKiv
    {
        internal static KIV Value;
    }

    internal sealed class GuidEquality
    {
        /// <summary>
        /// Guid equality compares all 16 bytes by value.
        /// </summary>
        internal static bool Equal(Guid left, Guid right) => left == right;
    }

    internal sealed class StringEquality
    {
        /// <summary>
        /// String == is ordinal and case-sensitive, and two nulls count as equal.
        /// </summary>
        internal static bool Equal(string left, string right) => left == right;
    }

    internal sealed class ByteArrayFactory
    {
        /// <summary>
        /// Zero gives an empty array; a negative length throws OverflowException.
        /// </summary>
        internal static byte[] Create(int length) => new byte[length];
    }

    internal sealed class ConcatArray
    {
        /// <summary>
        /// Null elements count as empty strings, while a null array throws ArgumentNullException.
        /// </summary>
        internal static string Join(string[] parts) => string.Concat(parts);
    }

    internal sealed class DateTimeAddition
    {
        /// <summary>
        /// 10:00 plus 90 minutes gives 11:30; a result past DateTime's range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static DateTime Add(DateTime time, TimeSpan span) => time + span;
    }

    internal sealed class ByteArrayLength
    {
        internal static nuint Of(byte[] bytes) => (nuint)bytes.Length;
    }

    internal sealed class SharedLock
    {
        /// <summary>
        /// Locking on this object while it is still null throws ArgumentNullException.
        /// </summary>
        internal static object Value;
    }

    internal sealed class SharedStrings
    {
        internal static string[] Value;
    }

    internal sealed class PointerInequality
    {
        /// <summary>
        /// IntPtr and nint are the same type here, so NotEqual(IntPtr.Zero, 0) is false.
        /// </summary>
        internal static bool NotEqual(IntPtr pointer, nint value) => pointer != value;
    }

    internal sealed class Concat4
    {
        /// <summary>
        /// Joins left to right and treats null as empty, so ("a", null, "b", "c") gives "abc".
        /// </summary>
        internal static string Join(string first, string second, string third, string fourth) => (((first + second) + third) + fourth);
    }

    internal sealed class Concat3
    {
        /// <summary>
        /// Each argument's ToString is used and null becomes empty, so (1, "-", 2) gives "1-2".
        /// </summary>
        internal static string Join(object first, object second, object third) => string.Concat(first, second, third);
    }

    internal sealed class Concat2
    {
        internal static string Join(object first, object second) => string.Concat(first, second);
    }
}
