/*
 * Count and byte size of the files whose ignore type changed, both starting at zero.
 */
namespace A
{
    public class IgnoreResult
    {
        public IgnoreResult()
        {
            this.Size = 0L;
            this.Count = 0;
        }

        public long Size;
        public int Count;
    }
}
