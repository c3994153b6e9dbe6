/*
 * Orders and compares firmware condition definitions by Id, then by their set of values, ignoring
 * the order in which the values are listed. Equals is defined as Compare returning zero.
 * GetHashCode mixes the Id hash with an order-independent sum of value hashes, so definitions that
 * Compare treats as equal hash alike. A shared instance is exposed through Common, and
 * ConditionValueComparer reuses NullCompareTo for the same null ordering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile
{
	public class ConditionDefinitionEqualityComparer : IEqualityComparer<IFirmwareConditionDefiniton>, IComparer<IFirmwareConditionDefiniton>, IComparer
	{
		private static ConditionDefinitionEqualityComparer _common;

		public static ConditionDefinitionEqualityComparer Common => ThreadSafe.LazyInit(ref _common);

		public bool Equals(IFirmwareConditionDefiniton x, IFirmwareConditionDefiniton y)
		{
			return Compare(x, y) == 0;
		}

		/// <summary>
		/// Throws for a null definition, while Compare orders null before any definition.
		/// </summary>
		public int GetHashCode(IFirmwareConditionDefiniton obj)
		{
			obj.ThrowIfNull(nameof(obj));

			unchecked
			{
				const int seed = 17;
				const int factor = 31;

				var hashCode = seed;
				hashCode = hashCode * factor + obj.Id.GetHashCode();

				// The value hashes are summed so the result does not depend on the order the
				// values are listed in, matching Compare, which sorts them first.
				var valuesHash = 0;

				foreach (var value in obj.Values)
				{
					valuesHash += ConditionValueComparer.Common.GetHashCode(value);
				}

				hashCode = hashCode * factor + valuesHash;

				return hashCode;
			}
		}

		/// <summary>
		/// Order of checks: nulls first, then Id ordinally, then null value lists, then value
		/// count, then value Ids pairwise after sorting. Example: Id "a" with values [y, x] and Id
		/// "a" with values [x, y] both sort to [x, y] and compare as 0.
		/// </summary>
		public int Compare(IFirmwareConditionDefiniton x, IFirmwareConditionDefiniton y)
		{
			var nullCompareTo = NullCompareTo(x, y);

			if (nullCompareTo != null)
			{
				return nullCompareTo.Value;
			}

			var ret = string.CompareOrdinal(x.Id, y.Id);

			if (ret != 0)
			{
				return ret;
			}

			nullCompareTo = NullCompareTo(x.Values, y.Values);

			if (nullCompareTo != null)
			{
				return nullCompareTo.Value;
			}

			ret = x.Values.Count.CompareTo(y.Values.Count);

			if (ret != 0)
			{
				return ret;
			}

			// Both arrays are sorted by value Id, so definitions that list the same values in
			// different orders compare equal.
			var xArr = x.Values.AsArray();
			var yArr = y.Values.AsArray();

			Array.Sort(xArr, ConditionValueComparer.Common);
			Array.Sort(yArr, ConditionValueComparer.Common);

			// The counts were shown equal above, so i stays inside both arrays.
			for (var i = 0; i < x.Values.Count; i++)
			{
				var xValue = xArr[i].Id;
				var yValue = yArr[i].Id;

				ret = string.CompareOrdinal(xValue, yValue);

				if (ret != 0)
				{
					return ret;
				}
			}

			return 0;
		}

		/// <summary>
		/// Arguments that do not implement the interface become null and follow the null ordering.
		/// </summary>
		public int Compare(object x, object y)
		{
			return Compare(x as IFirmwareConditionDefiniton, y as IFirmwareConditionDefiniton);
		}

		/// <summary>
		/// Returns a result only when at least one side is null, ordering null before non-null. A
		/// null return means both sides are present and the caller must keep comparing.
		/// </summary>
		internal static int? NullCompareTo<T>(T x, T y) where T : class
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
