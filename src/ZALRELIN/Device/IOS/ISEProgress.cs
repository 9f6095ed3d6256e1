/*
 * Defines the contract for a progress receiver: a percent callback, a read-only progress
 * percentage, and settable error code, error text and sync result.
 */
using System.Data.SQLite;

namespace ZALRELIN.Device.IOS
{
    public interface ISEProgress
    {
        void OnSEProgress(int percent);
        int SEErrorCode
        {
            get;
            set;
        }
        string SEErrorText
        {
            get;
            set;
        }
        SyncResult SESyncResult
        {
            get;
            set;
        }

        int SEProgressPercentage
        {
            get;
        }
    }
}
