/*
 * Defines BOOL, which wraps a 32-bit int, and BOOLEAN, which wraps a single byte, as readonly
 * structs. Their equality, inequality and hashing all work on the raw stored value, so BOOL values
 * of 1 and 2 compare unequal even though both are nonzero. Conversions to the underlying integer
 * are implicit. Turning an integer into one of these types needs an explicit cast.
 */
using System;
using System.Diagnostics;

namespace Windows.Win32.Foundation
{
    [DebuggerDisplay("{Value}")]
    internal readonly partial struct BOOL :
        IEquatable<BOOL>
    {
        /// <summary>
        /// Raw value exchanged with native code. Zero means false, and any other value is kept
        /// exactly as received.
        /// </summary>
        internal readonly int Value;

        internal BOOL(int value) => Value = value;

        public static implicit operator int(BOOL value) => value.Value;

        /// <summary>
        /// An int must be cast explicitly to become a BOOL, while reading one back as an int
        /// happens implicitly.
        /// </summary>
        public static explicit operator BOOL(int value) => new BOOL(value);

        public static bool operator ==(BOOL left, BOOL right) => left.Value == right.Value;

        public static bool operator !=(BOOL left, BOOL right) => !(left == right);

        public bool Equals(BOOL other) => this.Value == other.Value;

        public override bool Equals(object obj) => obj is BOOL other && Equals(other);

        public override int GetHashCode() => this.Value.GetHashCode();
    }

    [DebuggerDisplay("{Value}")]
    internal readonly partial struct BOOLEAN :
        IEquatable<BOOLEAN>
    {
        /// <summary>
        /// Raw byte exchanged with native code. The bool conversions in the other partial file
        /// write only 0 or 1 here.
        /// </summary>
        internal readonly byte Value;

        internal BOOLEAN(byte value) => Value = value;

        public static implicit operator byte(BOOLEAN value) => value.Value;

        public static explicit operator BOOLEAN(byte value) => new BOOLEAN(value);

        public static bool operator ==(BOOLEAN left, BOOLEAN right) => left.Value == right.Value;

        public static bool operator !=(BOOLEAN left, BOOLEAN right) => !(left == right);

        public bool Equals(BOOLEAN other) => this.Value == other.Value;

        public override bool Equals(object obj) => obj is BOOLEAN other && Equals(other);

        public override int GetHashCode() => this.Value.GetHashCode();
    }
}
