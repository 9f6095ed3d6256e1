/*
 * Hard-casts an object to the SyncCompletedHandler delegate; a mismatched type throws
 * InvalidCastException.
 */
using ZALRELIN.Device;

namespace A
{
    internal sealed class SyncCompletedHandlerCast
    {
        internal static SyncCompletedHandler Cast(object value)
        {
            return (SyncCompletedHandler)value;
        }
    }
}
