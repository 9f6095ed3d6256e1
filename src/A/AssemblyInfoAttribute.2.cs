namespace A
{
    /// <summary>
    /// assembly特性的模拟.
    /// </summary>
    internal class AssemblyInfoAttribute : System.Attribute
    {
        /// <summary>
        /// The string argument is discarded, so applying this attribute stores no data.
        /// </summary>
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
