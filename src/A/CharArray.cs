/*
 * Allocates a char array of the given length; a negative length throws.
 */
namespace A
{
    internal sealed class CharArray
    {
        internal static char[] Create(int length)
        {
            return new char[length];
        }
    }
}
