/*
 * Hard-casts an object to XJN, the type that Scan and Clean return.
 */
namespace A
{
    internal sealed class TaskCast
    {
        internal static XJN Cast(object value)
        {
            return (XJN)value;
        }
    }
}
