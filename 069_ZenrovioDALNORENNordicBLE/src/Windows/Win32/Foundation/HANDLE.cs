/*
 * A value type wrapping a native handle stored as nint. Two handles are equal when their raw
 * values match, and the hash comes from that value. A default instance holds zero, so IsNull is
 * true for it. Converting to nint is implicit, while building a HANDLE from an nint requires an
 * explicit cast.
 */
using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation
{
    /// <summary>
    /// Represents a Win32 HANDLE, which is generally an opaque pointer.
    /// </summary>
    [DebuggerDisplay("{Value}")]
    internal readonly struct HANDLE : IEquatable<HANDLE>
    {
        internal HANDLE(nint value)
        {
            Value = value;
        }

        internal readonly nint Value;

        public static implicit operator nint(HANDLE value) => value.Value;
        public static explicit operator HANDLE(nint value) => new HANDLE(value);

        internal bool IsNull => Value == IntPtr.Zero;

        public static bool operator ==(HANDLE left, HANDLE right)
        {
            return left.Value == right.Value;
        }

        public static bool operator !=(HANDLE left, HANDLE right)
        {

            return !(left == right);
        }

        public bool Equals(HANDLE other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            // Only a boxed HANDLE can compare equal; any other object, including a plain nint,
            // returns false.
            return obj is HANDLE && Equals((HANDLE)obj);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
