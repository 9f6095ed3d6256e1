using System;
using System.Threading;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Raised once when a task ends, with the task as sender.
    /// </summary>
    public delegate void SyncCompletedHandler(object sender, SyncCompletedEventArgs e);

    public class SyncCompletedEventArgs : EventArgs
    {
        public SyncCompletedEventArgs(SyncResult result, object userState)
        {
            Result = result;
            UserState = userState;
        }

        public SyncResult Result { get; private set; }

        public object UserState { get; private set; }
    }

    /// <summary>
    /// A task running on a background thread.
    /// </summary>
    public interface IAsyncTask
    {
        void Cancel();
        SyncResult SyncResult { get; }
        int ErrorCode { get; }
        string ErrorText { get; }
        int ProgressPercentage { get; }
        object UserState { get; }
    }

    public class AsyncTask : IAsyncTask
    {
        private SyncCompletedHandler completed;
        private Thread thread;

        public AsyncTask(SyncCompletedHandler completed, object userState)
        {
            this.completed = completed;
            UserState = userState;
            ErrorText = string.Empty;
        }

        /// <summary>
        /// Starts OnWork on a background thread; a suspended task waits for a later Start(false).
        /// </summary>
        public bool Start(bool suspended)
        {
            if (thread == null)
            {
                thread = new Thread(() => OnWork(UserState));
                thread.IsBackground = true;
            }
            if (suspended || (thread.ThreadState & ThreadState.Unstarted) == 0)
            {
                return false;
            }
            thread.Start();
            return true;
        }

        /// <summary>
        /// The work; a task fires its completion itself.
        /// </summary>
        protected virtual bool OnWork(object userState)
        {
            return true;
        }

        /// <summary>
        /// Blocks until the work has ended; -1 waits without limit.
        /// </summary>
        public bool Wait(int millisecondsTimeout)
        {
            return thread == null || thread.Join(millisecondsTimeout);
        }

        public virtual void Cancel()
        {
            IsCancelled = true;
        }

        public bool IsCancelled { get; private set; }

        public SyncResult SyncResult { get; set; }

        public int ErrorCode { get; set; }

        public string ErrorText { get; set; }

        public int ProgressPercentage { get; private set; }

        public object UserState { get; private set; }

        protected void OnProgress(int percent)
        {
            ProgressPercentage = percent;
        }

        protected void FireCompleted(bool success)
        {
            if (completed != null)
            {
                completed(this, new SyncCompletedEventArgs(SyncResult, UserState));
            }
        }
    }
}
