/*
 * Orders and compares condition values by ordinal Id only, with null values first. The single
 * shared instance, Common, is the one that ConditionDefinitionEqualityComparer uses to sort and
 * hash values.
 */
using System.Collections;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile
{
    public class ConditionValueComparer : IEqualityComparer<IFirmwareConditionValue>, IComparer<IFirmwareConditionValue>, IComparer
    {
        private static ConditionValueComparer _common;

        public static ConditionValueComparer Common => ThreadSafe.LazyInit(ref _common);

        public bool Equals(IFirmwareConditionValue x, IFirmwareConditionValue y)
        {
            return Compare(x, y) == 0;
        }

        public int GetHashCode(IFirmwareConditionValue obj)
        {
            obj.ThrowIfNull(nameof(obj));

            // The unchecked block lets the multiply by 397 wrap on overflow instead of throwing.
            // Like Compare, the hash uses only the Id, so equal values always hash alike. The hash
            // requires a non-null Id.
            unchecked
            {
                var result = 0x3FFEFFFF;
                result = (result * 397) ^ obj.Id.GetHashCode();
                return result;
            }
        }

        public int Compare(IFirmwareConditionValue x, IFirmwareConditionValue y)
        {
            var intCompareTo = ConditionDefinitionEqualityComparer.NullCompareTo(x, y);
            if (intCompareTo != null)
            {
                return intCompareTo.Value;
            }

            // Ordinal comparison is case-sensitive, so "Production" and "production" are different
            // values here.
            return string.CompareOrdinal(x.Id, y.Id);
        }

        public int Compare(object x, object y)
        {
            return Compare(x as IFirmwareConditionValue, y as IFirmwareConditionValue);
        }
    }
}
