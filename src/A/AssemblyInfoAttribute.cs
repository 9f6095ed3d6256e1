/*
 * Attribute taking one string argument whose constructor stores nothing.
 */
using System;

namespace A
{
    /// <summary>
    /// assembly特性的模拟.
    /// </summary>
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
