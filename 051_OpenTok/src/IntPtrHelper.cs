/*
 * Converts between managed objects and GCHandle pointers that native code can carry as user data,
 * and reads NUL-terminated UTF-8 strings from native memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace OpenTok
{
    internal class IntPtrHelper
    {
        internal static IntPtr ToIntPtr(object obj)
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(obj));
        }

        internal static T FromIntPtr<T>(IntPtr ptr) where T : class
        {
            return GCHandle.FromIntPtr(ptr).Target as T;
        }

        internal static void Free(IntPtr ptr)
        {
            var handle = GCHandle.FromIntPtr(ptr);
            if (handle.IsAllocated) {
                handle.Free();
            }
        }

        internal static unsafe String FromUtf8IntPtr(IntPtr utf8NativeString, uint maxLength)
        {
            if (utf8NativeString == IntPtr.Zero || maxLength == 0)
                return null;

            byte* npt = (byte*)utf8NativeString;

            // Scans at most maxLength bytes for the terminator. For bytes 'h','i',0 it stops at i
            // = 2 and decodes two bytes. If no terminator falls in range, it returns null.
            for (int i = 0; i < maxLength; i++) {
                if (npt[i] == 0) {
                    return Encoding.UTF8.GetString(npt, i);
                }
            }
            return null;
        }
    }

}
