/*
 * True when the strings differ by ordinal comparison; two nulls count as equal.
 */
namespace A
{
    internal sealed class StringNotEqual
    {
        internal static bool Compare(string first, string second)
        {
            return first != second;
        }
    }
}
