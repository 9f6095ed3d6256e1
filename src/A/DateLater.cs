/*
 * True only when first is strictly later than second; equal values give false.
 */
using System;

namespace A
{
    internal sealed class DateLater
    {
        internal static bool Compare(DateTime first, DateTime second)
        {
            return first > second;
        }
    }
}
