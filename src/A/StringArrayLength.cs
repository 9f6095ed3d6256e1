/*
 * Returns the string array's length as a UIntPtr; a null array throws.
 */
using System;

namespace A
{
    internal sealed class StringArrayLength
    {
        internal static UIntPtr Get(string[] values)
        {
            return (UIntPtr)((ulong)((long)values.Length));
        }
    }
}
