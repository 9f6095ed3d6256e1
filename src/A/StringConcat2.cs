/*
 * Joins two strings; as with +, a null argument counts as empty.
 */
namespace A
{
    internal sealed class StringConcat2
    {
        internal static string Concat(string first, string second)
        {
            return first + second;
        }
    }
}
