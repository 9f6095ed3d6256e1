/*
 * Passes log messages to Trace, with the LogLevel's name as the category.
 */
using System.Diagnostics;

namespace ZALRELIN.Common
{
    public enum LogLevel
    {
        ZALRELIN_DEBUG,
        Errors,
        LOGLVL_ERROR
    }

    public static class Loger
    {
        public static void WriteLine(string message, LogLevel level)
        {
            Trace.WriteLine(message, level.ToString());
        }
    }
}
