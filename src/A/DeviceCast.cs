/*
 * Hard-casts an object to OJV; a value of another type throws InvalidCastException.
 */
namespace A
{
    internal sealed class DeviceCast
    {
        internal static OJV Cast(object value)
        {
            return (OJV)value;
        }
    }
}
