/*
 * Immutable value pair of a byte ID and a word size in bytes, compared field by field.
 */
#region Using Directives
using System;

#endregion

// ReSharper disable once CheckNamespace
namespace PRINOZO.Common.Parameters.MemoryModel
{
    /// <summary>
    /// Value type that provides information on a particular memory.
    /// </summary>
    public struct MemoryProperties : IEquatable<MemoryProperties>
    {
        public readonly byte ID;
        public readonly ushort WordSizeInBytes;

        public MemoryProperties(byte id, ushort wordSizeInBytes)
        {
            ID = id;
            WordSizeInBytes = wordSizeInBytes;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            // Unboxes only when obj is a MemoryProperties; any other type compares unequal.
            return obj is MemoryProperties && Equals((MemoryProperties)obj);
        }

        public bool Equals(MemoryProperties other) => ID == other.ID && WordSizeInBytes == other.WordSizeInBytes;

        public override int GetHashCode()
        {
            unchecked
            {
                // ID is multiplied by 397 before the XOR so that it does not cancel against the
                // word size. Example: ID 2 with word size 3 gives 794 ^ 3 = 793. The product is at
                // most 255 * 397, so it never reaches the int limit.
                return (ID.GetHashCode() * 397) ^ WordSizeInBytes.GetHashCode();
            }
        }

        public static bool operator ==(MemoryProperties left, MemoryProperties right) => left.Equals(right);

        public static bool operator !=(MemoryProperties left, MemoryProperties right) => !left.Equals(right);
    }
}
