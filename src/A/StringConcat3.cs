/*
 * Joins three strings in order; as with +, null arguments count as empty.
 */
namespace A
{
    internal sealed class StringConcat3
    {
        internal static string Concat(string first, string second, string third)
        {
            return first + second + third;
        }
    }
}
