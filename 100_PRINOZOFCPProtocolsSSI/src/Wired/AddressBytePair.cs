/*
 * An immutable pair of a non-negative byte address and the byte value at it. Equality, hashing and
 * the == and != operators all compare both fields, so pairs can serve as set members or dictionary
 * keys.
 */
using System;

namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    public struct AddressBytePair : IEquatable<AddressBytePair>
    {
        public readonly int ByteAddress;
        public readonly byte Value;

        public AddressBytePair(int byteAddress, byte value)
        {
            // Only the constructor checks the address. default(AddressBytePair) skips it and
            // yields address 0 with value 0.
            if (byteAddress < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(byteAddress), "Byte address must not be negative");
            }

            ByteAddress = byteAddress;
            Value = value;
        }

        #region Equality members

        public override bool Equals(object obj)
        {
            return obj is AddressBytePair && Equals((AddressBytePair) obj);
        }

        public bool Equals(AddressBytePair other)
        {
            return ByteAddress == other.ByteAddress && Value == other.Value;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply wrap silently for large addresses instead of
                // throwing. Example: address 1, value 2 gives 397 ^ 2 = 399.
                return (ByteAddress*397) ^ Value.GetHashCode();
            }
        }

        public static bool operator ==(AddressBytePair left, AddressBytePair right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(AddressBytePair left, AddressBytePair right)
        {
            return !left.Equals(right);
        }

        #endregion
    }
}
