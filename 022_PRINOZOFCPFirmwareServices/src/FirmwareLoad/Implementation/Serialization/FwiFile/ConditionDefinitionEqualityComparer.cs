/*
 * Gives condition definitions a total order and an equality that both use only the Id and the set
 * of value Ids; descriptions are ignored. Null definitions sort first. Value order inside a
 * definition does not matter, because both value lists are sorted with ConditionValueComparer
 * before they are compared. The null-ordering helper is shared with ConditionValueComparer, so
 * both comparers order null the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile
{
    public class ConditionDefinitionEqualityComparer : IEqualityComparer<IFirmwareConditionDefiniton>, IComparer<IFirmwareConditionDefiniton>, IComparer
    {
        private static ConditionDefinitionEqualityComparer _common;

        public static ConditionDefinitionEqualityComparer Common => ThreadSafe.LazyInit(ref _common);

        public bool Equals(IFirmwareConditionDefiniton x, IFirmwareConditionDefiniton y)
        {
            return Compare(x, y) == 0;
        }

        public int GetHashCode(IFirmwareConditionDefiniton obj)
        {
            obj.ThrowIfNull(nameof(obj));

            var result = 17;
            result = (result * 31) + obj.Id.GetHashCode();
            // Compare sorts the values first, so the value hashes are summed to keep the hash
            // independent of the order of the values.
            var valuesHash = 0;
            foreach (var conditionValue in obj.Values)
            {
                valuesHash += ConditionValueComparer.Common.GetHashCode(conditionValue);
            }

            result = (result * 31) + valuesHash;

            return result;
        }

        /// <summary>
        /// Compares in this order: nulls, then the ordinal Id, then null value lists, then the
        /// number of values, then the sorted value Ids pair by pair. Example: {a,b} against {b,a}
        /// gives 0. {a,b} against {a,c} compares "b" with "c" and returns a negative number.
        /// </summary>
        public int Compare(IFirmwareConditionDefiniton x, IFirmwareConditionDefiniton y)
        {
            var intCompareTo = NullCompareTo(x, y);
            if (intCompareTo != null)
            {
                return intCompareTo.Value;
            }

            var stringCompareTo = string.CompareOrdinal(x.Id, y.Id);
            if (stringCompareTo != 0)
            {
                return stringCompareTo;
            }

            intCompareTo = NullCompareTo(x.Values, y.Values);
            if (intCompareTo != null)
            {
                return intCompareTo.Value;
            }

            // Because the count is checked first, a definition with one value sorts before one
            // with two values whenever the Ids are equal, whatever the value Ids are.
            stringCompareTo = x.Values.Count.CompareTo(y.Values.Count);
            if (stringCompareTo != 0)
            {
                return stringCompareTo;
            }

            // The pairwise loop relies on these copies being sorted by the same comparer, so that
            // matching positions hold the values to compare.
            var xArray = x.Values.AsArray();
            var yArray = y.Values.AsArray();

            Array.Sort(xArray, ConditionValueComparer.Common);
            Array.Sort(yArray, ConditionValueComparer.Common);

            for (var i = 0; i < x.Values.Count; i++)
            {
                var xId = xArray[i].Id;
                var yId = yArray[i].Id;

                stringCompareTo = string.CompareOrdinal(xId, yId);
                if (stringCompareTo != 0)
                {
                    return stringCompareTo;
                }
            }

            return 0;
        }

        /// <summary>
        /// The `as` casts turn any object of another type into null. Two such objects therefore
        /// compare equal, and one of them sorts before any real definition.
        /// </summary>
        public int Compare(object x, object y)
        {
            return Compare(x as IFirmwareConditionDefiniton, y as IFirmwareConditionDefiniton);
        }

        /// <summary>
        /// Returns 0, -1 or 1 when at least one side is null, so that null sorts first. It returns
        /// null when both sides are non-null, which tells the caller to go on comparing.
        /// </summary>
        internal static int? NullCompareTo<T>(T x, T y)
            where T : class
        {
            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            return null;
        }
    }
}
