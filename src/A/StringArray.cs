/*
 * Allocates a string array of the given length with every entry null.
 */
namespace A
{
    internal sealed class StringArray
    {
        internal static string[] Create(int length)
        {
            return new string[length];
        }
    }
}
