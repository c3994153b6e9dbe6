using System;
using System.Runtime.InteropServices;

namespace Zenrovio.AudiogramModule.Data
{
    /// <summary>
    /// Native memory of the session records the converters fill in place.
    /// </summary>
    internal static unsafe class SessionRecordMemory
    {
        internal static void* @new(int size)
        {
            return (void*)Marshal.AllocHGlobal(size);
        }

        internal static void delete(void* memory)
        {
            Marshal.FreeHGlobal((IntPtr)memory);
        }
    }
}
