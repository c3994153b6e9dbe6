/*
 * Compares firmware condition values only by Id, using ordinal string comparison, with null
 * ordered before any value. Equals is Compare returning zero, and a shared instance is exposed
 * through Common. ConditionValue.CompareTo and ConditionDefinitionEqualityComparer both rely on
 * it.
 */
using System.Collections;
using System.Collections.Generic;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile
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

			unchecked
			{
				// Multiplication binds before XOR, so this is a fixed constant XORed with the Id's
				// hash. Values with equal Ids, which Compare treats as equal, therefore hash
				// alike.
				return 1073676287 * 397 ^ obj.Id.GetHashCode();
			}
		}

		public int Compare(IFirmwareConditionValue x, IFirmwareConditionValue y)
		{
			var nullCompareTo = ConditionDefinitionEqualityComparer.NullCompareTo(x, y);

			if (nullCompareTo != null)
			{
				return nullCompareTo.Value;
			}

			return string.CompareOrdinal(x.Id, y.Id);
		}

		/// <summary>
		/// Arguments that do not implement IFirmwareConditionValue become null and follow the null
		/// ordering.
		/// </summary>
		public int Compare(object x, object y)
		{
			return Compare(x as IFirmwareConditionValue, y as IFirmwareConditionValue);
		}
	}
}
