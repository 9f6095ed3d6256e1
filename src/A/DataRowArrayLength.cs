/*
 * Returns the row array's length as a UIntPtr; a null array throws.
 */
using System;
using System.Data;

namespace A
{
    internal sealed class DataRowArrayLength
    {
        internal static UIntPtr Get(DataRow[] rows)
        {
            return (UIntPtr)((ulong)((long)rows.Length));
        }
    }
}
