using System;

namespace A
{
    class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// The string is accepted and discarded; the attribute keeps nothing.
        /// </summary>
        public AssemblyInfoAttribute(string str) { }
    }
}
