/*
 * Hard-casts an object to ERX; a value of another type throws.
 */
namespace A
{
    internal sealed class StateCast
    {
        internal static ERX Cast(object value)
        {
            return (ERX)value;
        }
    }
}
