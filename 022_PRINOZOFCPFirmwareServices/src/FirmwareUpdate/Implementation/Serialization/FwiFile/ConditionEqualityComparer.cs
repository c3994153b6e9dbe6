/*
 * Compares Condition objects by Id first and then by Value. Equals and GetHashCode ignore case
 * through ordinal ignore-case rules, so the two stay consistent for hashed collections. The two
 * Compare overloads order with plain ordinal comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile
{
    /// <inheritdoc />
    /// <summary>
    /// Custom equality comparer for comparing <see cref="T:PRINOZO.FCP.FirmwareServices.FirmwareLoad.Condition" /> objects. 
    /// This handles case insensitive strings comparison.
    /// </summary>
    public class ConditionEqualityComparer : IEqualityComparer<Condition>, IComparer, IComparer<Condition>
    {
        /// <summary>
        /// Shared instance, created on first access through ThreadSafe.LazyInit and stored in
        /// _common.
        /// </summary>
        public static ConditionEqualityComparer Common => ThreadSafe.LazyInit(ref _common);
        private static ConditionEqualityComparer _common;

        /// <inheritdoc />
        public bool Equals(Condition x, Condition y)
        {
            if (x == null || y == null)
            {
                // Reached when at least one side is null, so the result is true only when both are
                // null.
                return ReferenceEquals(x, y);
            }

            // Compare values.
            return x.Id.Equals(y.Id, StringComparison.OrdinalIgnoreCase) && x.Value.Equals(y.Value, StringComparison.OrdinalIgnoreCase);
        }

        /// <inheritdoc />
        public int GetHashCode(Condition obj)
        {
            obj.ThrowIfNull(nameof(obj));

            unchecked
            {
                // Hashing with the ignore-case comparer makes "ABC" and "abc" hash alike, matching
                // Equals; unchecked lets the multiply by 397 wrap on overflow instead of throwing.
                int hashCode = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Id);
                hashCode = (hashCode * 397) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Value);
                return hashCode;
            }
        }

        /// <inheritdoc />
        public int Compare(Condition x, Condition y)
        {
            // Id decides the order; Value is compared only when the Ids are ordinally equal.
            int compareCompatibilityType = string.CompareOrdinal(x.Id, y.Id);
            if (compareCompatibilityType != 0)
            {
                return compareCompatibilityType;
            }

            return string.CompareOrdinal(x.Value, y.Value);
        }

        /// <inheritdoc />
        public int Compare(object x, object y)
        {
            // Any argument that is not a Condition becomes null before the typed overload is
            // called.
            return Compare(x as Condition, y as Condition);
        }
    }
}
