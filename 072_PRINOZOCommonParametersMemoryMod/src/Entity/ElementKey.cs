/*
 * Identifies one element by four indices and orders keys by context, then group, then parameter,
 * then element index. The equality operators and both Equals methods reduce to CompareTo returning
 * zero, and each constructed key computes its hash once through a lazy value.
 */
using System;
using static System.FormattableString;

namespace PRINOZO.Common.Parameters.MemoryModel.Entity
{
    public struct ElementKey : IEquatable<ElementKey>, IComparable<ElementKey>
    {
        private readonly Lazy<int> _hashCode;

        public ushort ContextIndex { get; }
        public ushort GroupIndex { get; }
        public ushort ParameterIndex { get; }
        public int ElementIndex { get; }

        public ElementKey(ushort contextIndex, ushort groupIndex, ushort parameterIndex, int elementIndex)
        {
            // Clears every field first, so the struct is fully assigned before an instance method
            // is bound as a delegate below.
            this = default;
            GroupIndex = groupIndex;
            ContextIndex = contextIndex;
            ElementIndex = elementIndex;
            ParameterIndex = parameterIndex;
            // Binding CalculateHashCode boxes a copy of this struct, so the four indices must
            // already be set here or the hash would use zeros.
            _hashCode = new Lazy<int>(CalculateHashCode);
        }

        public int CompareTo(ElementKey other)
        {
            var result = ContextIndex.CompareTo(other.ContextIndex);
            if (result != 0)
            {
                return result;
            }

            result = GroupIndex.CompareTo(other.GroupIndex);
            if (result != 0)
            {
                return result;
            }

            result = ParameterIndex.CompareTo(other.ParameterIndex);
            if (result != 0)
            {
                return result;
            }

            return ElementIndex.CompareTo(other.ElementIndex);
        }

        public static bool operator ==(ElementKey a, ElementKey b) => a.CompareTo(b) == 0;
        public static bool operator !=(ElementKey a, ElementKey b) => !(a == b);
        public bool Equals(ElementKey other) => this == other;
        public override bool Equals(object obj) => obj is ElementKey key && this == key;
        /// <summary>
        /// A default-constructed key has no lazy value, so its hash is computed on each call.
        /// </summary>
        public override int GetHashCode() => _hashCode?.Value ?? CalculateHashCode();

        public override string ToString() =>
            Invariant($"Context: {ContextIndex}, Group: {GroupIndex}, Parameter: {ParameterIndex}, Element: {ElementIndex}");

        private int CalculateHashCode() =>
            (((ContextIndex.GetHashCode() * 397) ^ GroupIndex.GetHashCode()) * 397 ^ ParameterIndex.GetHashCode()) * 397 ^ ElementIndex.GetHashCode();
    }
}
