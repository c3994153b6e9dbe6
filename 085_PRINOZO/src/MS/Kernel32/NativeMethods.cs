using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace MS.Kernel32
{
    /// <summary>
    /// Both calls return false on failure, and the out value is then not meaningful. HiPerfTimer
    /// checks only the frequency result and ignores the counter result.
    /// </summary>
    internal static class NativeMethods
    {
        /* Retrieves the current value of the high-resolution performance counter, which is a high resolution (<1us)
         * time stamp that can be used for time-interval measurements. */
        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceCounter")]
        public static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        /* Retrieves the frequency of the high-resolution performance counter, if one exists. */
        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceFrequency")]
        public static extern bool QueryPerformanceFrequency(out long lpFrequency);
    }
}
