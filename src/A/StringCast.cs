/*
 * Soft-casts an object to string, returning null when it is not one.
 */
namespace A
{
    internal sealed class StringCast
    {
        internal static string Cast(object value)
        {
            return value as string;
        }
    }
}
