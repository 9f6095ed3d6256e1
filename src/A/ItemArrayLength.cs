/*
 * Returns the item array's LongLength as a UIntPtr; a null array throws.
 */
using System;

namespace A
{
    internal sealed class ItemArrayLength
    {
        internal static UIntPtr Get(RVL.IVL[] items)
        {
            return (UIntPtr)((ulong)items.LongLength);
        }
    }
}
