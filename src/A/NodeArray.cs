namespace A
{
    /// <summary>
    /// Creates an AppItemInfo array of the given length with null entries.
    /// </summary>
    internal sealed class NodeArray
    {
        internal static AppItemInfo[] Create(int length)
        {
            return new AppItemInfo[length];
        }
    }
}
