/*
 * Defines three immutable value keys that identify sparse sets of parameter elements by group,
 * parameter and element indices plus a byte map or a list of sub-keys. Each key orders itself
 * field by field, from the leading index to the trailing list, and treats a comparison result of
 * zero as equality, so sorting and equality always agree. Hash codes mix the same fields.
 * Comparing and hashing the lists is delegated to shared enumerable helpers.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    /// <summary>
    /// Identifies elements of one parameter: a parameter index, a starting element index and a byte
    /// map. The map list is held by reference, so if the caller later changes that list, this key's
    /// comparisons and hash change with it.
    /// </summary>
    public struct SparseParameterElements : System.IEquatable<SparseParameterElements>, System.IComparable<SparseParameterElements>
    {
        public SparseParameterElements(int parameterIndex, int elementIndex, System.Collections.Generic.IReadOnlyList<byte> elementMap)
        {
            this.ElementMap = elementMap;
            this.ElementIndex = elementIndex;
            this.ParameterIndex = parameterIndex;
        }

        public int ParameterIndex { get; }

        public int ElementIndex { get; }

        public System.Collections.Generic.IReadOnlyList<byte> ElementMap { get; }

        /// <summary>
        /// Orders by parameter index, then element index, and compares the byte maps with the
        /// shared helper only when both indices tie. For example, a key with parameter 1 and
        /// element 5 sorts before one with parameter 2 and element 0, whatever their maps hold.
        /// </summary>
        public int CompareTo(SparseParameterElements other)
        {
            var comparison = this.ParameterIndex.CompareTo(other.ParameterIndex);
            if (comparison != 0) return comparison;

            comparison = this.ElementIndex.CompareTo(other.ElementIndex);
            if (comparison != 0) return comparison;

            return Common.Extensions.System.EnumerableExtensions.Compare(this.ElementMap, other.ElementMap);
        }

        /// <summary>
        /// Equality is defined through CompareTo, so two keys are equal exactly when the ordering
        /// finds them level, including the map comparison.
        /// </summary>
        public bool Equals(SparseParameterElements other) => this.CompareTo(other) == 0;
        public static bool operator ==(SparseParameterElements left, SparseParameterElements right) => left.Equals(right);
        public static bool operator !=(SparseParameterElements left, SparseParameterElements right) => !left.Equals(right);

        public override bool Equals(object obj)
        {
            // Only an object of this exact struct type can compare equal. Null, or any other type,
            // even one with the same fields, gives false.
            if (obj is null || obj.GetType() != typeof(SparseParameterElements)) return false;
            return Equals((SparseParameterElements) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Seeded hash: for each field, the running value is multiplied by 397 and the
                // field's hash is XORed in. The unchecked block lets the multiplication wrap
                // instead of throwing in a checked build.
                int hashCode = 1073676287;
                hashCode = (hashCode * 397) ^ this.ParameterIndex.GetHashCode();
                hashCode = (hashCode * 397) ^ this.ElementIndex.GetHashCode();
                hashCode = (hashCode * 397) ^ Common.Extensions.System.EnumerableExtensions.GetHashCode(this.ElementMap);
                return hashCode;
            }
        }
    }

    /// <summary>
    /// Groups several sparse parameter entries under one group index. Ordering and equality follow
    /// the same pattern as above, with the whole Parameters list compared by the shared helper when
    /// the group indices tie.
    /// </summary>
    public struct GroupSparseMultiElementParameterKeys : System.IEquatable<GroupSparseMultiElementParameterKeys>, System.IComparable<GroupSparseMultiElementParameterKeys>
    {
        public GroupSparseMultiElementParameterKeys(int groupIndex, System.Collections.Generic.IReadOnlyList<SparseParameterElements> parameters)
        {
            this.GroupIndex = groupIndex;
            this.Parameters = parameters;
        }

        public int GroupIndex { get; }

        public System.Collections.Generic.IReadOnlyList<SparseParameterElements> Parameters { get; }

        public int CompareTo(GroupSparseMultiElementParameterKeys other)
        {
            var comparison = this.GroupIndex.CompareTo(other.GroupIndex);
            if (comparison != 0) return comparison;

            // The parameter lists are consulted only when both keys share a group index.
            return Common.Extensions.System.EnumerableExtensions.Compare(this.Parameters, other.Parameters);
        }

        public bool Equals(GroupSparseMultiElementParameterKeys other) => this.CompareTo(other) == 0;
        public static bool operator ==(GroupSparseMultiElementParameterKeys left, GroupSparseMultiElementParameterKeys right) => left.Equals(right);
        public static bool operator !=(GroupSparseMultiElementParameterKeys left, GroupSparseMultiElementParameterKeys right) => !left.Equals(right);

        public override bool Equals(object obj)
        {
            if (obj is null || obj.GetType() != typeof(GroupSparseMultiElementParameterKeys)) return false;
            return Equals((GroupSparseMultiElementParameterKeys) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same seed and 397 multiplier as above, over the group index and the
                // parameter list's hash.
                int hashCode = 1073676287;
                hashCode = (hashCode * 397) ^ this.GroupIndex.GetHashCode();
                hashCode = (hashCode * 397) ^ Common.Extensions.System.EnumerableExtensions.GetHashCode(this.Parameters);
                return hashCode;
            }
        }
    }

    /// <summary>
    /// Identifies parameters within one group: a group index, a starting parameter index and a byte
    /// map, laid out like SparseParameterElements.
    /// </summary>
    public struct SparseGroupParameterKeys : System.IEquatable<SparseGroupParameterKeys>, System.IComparable<SparseGroupParameterKeys>
    {
        public SparseGroupParameterKeys(int groupIndex, int parameterIndex, System.Collections.Generic.IReadOnlyList<byte> parameterMap)
        {
            this.GroupIndex = groupIndex;
            this.ParameterMap = parameterMap;
            this.ParameterIndex = parameterIndex;
        }

        public int GroupIndex { get; }

        public int ParameterIndex { get; }

        public System.Collections.Generic.IReadOnlyList<byte> ParameterMap { get; }

        /// <summary>
        /// The group index decides first, then the parameter index, then the map.
        /// </summary>
        public int CompareTo(SparseGroupParameterKeys other)
        {
            var comparison = this.GroupIndex.CompareTo(other.GroupIndex);
            if (comparison != 0) return comparison;

            comparison = this.ParameterIndex.CompareTo(other.ParameterIndex);
            if (comparison != 0) return comparison;

            return Common.Extensions.System.EnumerableExtensions.Compare(this.ParameterMap, other.ParameterMap);
        }

        public bool Equals(SparseGroupParameterKeys other) => this.CompareTo(other) == 0;
        public static bool operator ==(SparseGroupParameterKeys left, SparseGroupParameterKeys right) => left.Equals(right);
        public static bool operator !=(SparseGroupParameterKeys left, SparseGroupParameterKeys right) => !left.Equals(right);

        public override bool Equals(object obj)
        {
            if (obj is null || obj.GetType() != typeof(SparseGroupParameterKeys)) return false;
            return Equals((SparseGroupParameterKeys) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Same hash scheme as the other keys, over group index, parameter index and the
                // map's hash.
                int hashCode = 1073676287;
                hashCode = (hashCode * 397) ^ this.GroupIndex.GetHashCode();
                hashCode = (hashCode * 397) ^ this.ParameterIndex.GetHashCode();
                hashCode = (hashCode * 397) ^ Common.Extensions.System.EnumerableExtensions.GetHashCode(this.ParameterMap);
                return hashCode;
            }
        }
    }
}
