using System.Diagnostics;

namespace Calbevex.BELVIZA.Utilities
{
    /// <summary>
    /// Application log
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Writes the message as an error to the trace listeners.
        /// </summary>
        public static void WriteError(string message)
        {
            Trace.TraceError(message);
        }
    }
}
