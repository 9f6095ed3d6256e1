/*
 * Resets the referenced DateTime to default(DateTime), which is DateTime.MinValue.
 */
using System;

namespace A
{
    internal sealed class DateReset
    {
        internal static void Clear(ref DateTime value)
        {
            value = default(DateTime);
        }
    }
}
