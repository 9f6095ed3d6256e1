/*
 * Hard-casts an object to CIV; a value of another type throws.
 */
namespace A
{
    internal sealed class ValueCast
    {
        internal static CIV Cast(object value)
        {
            return (CIV)value;
        }
    }
}
