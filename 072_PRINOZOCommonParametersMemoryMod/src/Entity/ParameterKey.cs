/*
 * Identifies a parameter by bank, block and parameter name, or a whole block when the name is
 * empty or null. Keys compare and hash by value, so they work as dictionary keys. They sort
 * ordinally by bank, then block, then name.
 */
using System;
using System.Globalization;

namespace PRINOZO.Common.Parameters.MemoryModel.Entity
{
    public class ParameterKey : IComparable<ParameterKey>, IEquatable<ParameterKey>
    {
        public readonly string MemoryBank;
        public readonly string MemoryBlock;
        public readonly string Name;
        /// <summary>
        /// All three fields are readonly, so the hash is computed on first use and then reused.
        /// Lazy's default mode runs CalculateHashCode only once even when several threads ask at
        /// the same time.
        /// </summary>
        private readonly Lazy<int> _hashCode;

        public ParameterKey(string memoryBank, string memoryBlock, string parameterName)
        {
            MemoryBank = memoryBank;
            MemoryBlock = memoryBlock;
            Name = parameterName;

            _hashCode = new Lazy<int>(CalculateHashCode);
        }

        /// <summary>
        /// True if this key is a reference to a memory block instead of a parameter.
        /// </summary>
        public bool IsMemoryBlock => string.IsNullOrEmpty(Name);

        /// <summary>
        /// A parameter key prints as "[Bank][Block]Param". A block key has an empty name and prints
        /// as "[Bank][Block]".
        /// </summary>
        public override string ToString()
            => string.Format(CultureInfo.InvariantCulture, "[{0}][{1}]{2}", MemoryBank, MemoryBlock, Name);

        public override bool Equals(object? obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            if (!(obj is ParameterKey other))
                return false;

            return MemoryBank == other.MemoryBank
                   && MemoryBlock == other.MemoryBlock
                   && Name == other.Name;
        }

        /// <summary>
        /// The comparison is ordinal and field by field, so the block name only decides the order
        /// when the banks are equal. For example, [A][Z]x sorts before [B][A]x.
        /// </summary>
        public int CompareTo(ParameterKey? other)
        {
            var result = string.Compare(MemoryBank, other.MemoryBank, StringComparison.Ordinal);
            if (result == 0)
            {
                result = string.Compare(MemoryBlock, other.MemoryBlock, StringComparison.Ordinal);
                if (result == 0)
                {
                    result = string.Compare(Name, other.Name, StringComparison.Ordinal);
                }
            }

            return result;
        }

        public bool Equals(ParameterKey? other)
        {
            if (ReferenceEquals(this, other))
                return true;

            if (other is null)
                return false;

            return MemoryBank == other.MemoryBank
                   && MemoryBlock == other.MemoryBlock
                   && Name == other.Name;
        }

        public static bool operator ==(ParameterKey? lhs, ParameterKey? rhs)
        {
            if (lhs is null)
                return rhs is null;

            return lhs.Equals(rhs);
        }

        public static bool operator !=(ParameterKey? lhs, ParameterKey? rhs)
        {
            if (lhs is null)
                return rhs is not null;

            return !lhs.Equals(rhs);
        }

        public override int GetHashCode() => _hashCode.Value;

        /// <summary>
        /// The hash uses the same bank, block and name that Equals compares, so equal keys get
        /// equal hashes. A null name counts as 0.
        /// </summary>
        private int CalculateHashCode()
            => ((MemoryBank.GetHashCode()*397) ^ MemoryBlock.GetHashCode())*397 ^ (Name != null ? Name.GetHashCode() : 0);
    }
}
