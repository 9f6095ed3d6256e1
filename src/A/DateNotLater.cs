/*
 * True when first is earlier than or equal to second.
 */
using System;

namespace A
{
    internal sealed class DateNotLater
    {
        internal static bool Compare(DateTime first, DateTime second)
        {
            return first <= second;
        }
    }
}
