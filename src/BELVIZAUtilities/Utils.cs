using System.Threading;

namespace Calbevex.BELVIZA.Utilities
{
    /// <summary>
    /// General utilities
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Lets pending work run. There is no UI message loop here, so the current thread yields.
        /// </summary>
        public static void DoEvents()
        {
            Thread.Yield();
        }
    }
}
