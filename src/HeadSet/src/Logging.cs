/*
 * Writes tag-prefixed lines to System.Diagnostics.Trace, so they go wherever the registered
 * listeners send them.
 */
using System.Diagnostics;

namespace HeadSets
{
    public static class Logging
    {
        public static void WriteTrace(string tag, string message)
        {
            Trace.WriteLine($"[{tag}] {message}");
        }

        public static void WriteError(string tag, int errorCode, string message)
        {
            Trace.WriteLine($"[{tag}] Error {errorCode}: {message}");
        }
    }
}
