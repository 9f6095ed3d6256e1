namespace A
{
    /// <summary>
    /// Creates an XYX array of the given length with null entries.
    /// </summary>
    internal sealed class NodeArray
    {
        internal static XYX[] Create(int length)
        {
            return new XYX[length];
        }
    }
}
