/*
 * Soft-casts an object to FRX, returning null instead of throwing on a mismatch.
 */
namespace A
{
    internal sealed class OptionalCast
    {
        internal static FRX Cast(object value)
        {
            return value as FRX;
        }
    }
}
