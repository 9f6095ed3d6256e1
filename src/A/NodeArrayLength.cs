/*
 * Returns the node array's length as a UIntPtr; a null array throws.
 */
using System;

namespace A
{
    internal sealed class NodeArrayLength
    {
        internal static UIntPtr Get(AppItemInfo[] nodes)
        {
            return (UIntPtr)((ulong)((long)nodes.Length));
        }
    }
}
