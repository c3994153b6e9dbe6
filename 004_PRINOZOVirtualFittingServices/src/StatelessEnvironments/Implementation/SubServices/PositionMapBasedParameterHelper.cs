/*
 * Writes the parameter values that a position map stores for one position key into a destination
 * set of instrument values, retargeting each parameter identifier at the destination preset.
 * Scalar values are stored as they are. Enumerable values are merged element by element into the
 * existing destination list through SetEnumerableParameterValue, which is tried with the element
 * types double, bool, int, byte and string in that order until one matches.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
	public static class PositionMapBasedParameterHelper
	{
		public static void ApplyPositionMapToParameters<T>(
			this IPositionMap<T> positionMap,
			T positionKey,
			int destinationPresetIndex,
			string destinationPresetContext,
			DigitalInstrumentValues destinationParameterValues)
		{
			// The i-th identifier is paired with the i-th value of the key's entry, so both lists
			// are read by the same index.
			for (var i = 0; i < positionMap.ParameterIdentifiers.Count; i++)
			{
				var originalIdentifier = positionMap.ParameterIdentifiers[i];
				var destinationIdentifier = originalIdentifier;

				var firstCharacter = originalIdentifier.Name.FirstOrDefault();

				// Names starting with '#' are skipped; an empty name yields the default char and
				// is still processed.
				if (firstCharacter != '#')
				{
					// Contexts starting with Memory (ordinal match) move to the destination
					// preset's context. Other identifiers that carry an element get the
					// destination preset index as their element. All remaining identifiers are
					// written unchanged.
					if (originalIdentifier.Context.StartsWith("Memory", System.StringComparison.Ordinal))
					{
						destinationIdentifier = new ParameterIdentifier(
							destinationPresetContext,
							originalIdentifier.Name);
					}
					else if (originalIdentifier.Element.HasValue)
					{
						destinationIdentifier = new ParameterIdentifier(
							originalIdentifier.Context,
							originalIdentifier.Name,
							destinationPresetIndex);
					}

					var untypedParameterValue = positionMap[positionKey].ParameterValues[i];

					if (untypedParameterValue is IEnumerable && (SetEnumerableParameterValue<double>(
						destinationParameterValues,
						destinationIdentifier,
						(IEnumerable)untypedParameterValue)
						|| SetEnumerableParameterValue<bool>(
						destinationParameterValues,
						destinationIdentifier,
						(IEnumerable)untypedParameterValue)
						|| SetEnumerableParameterValue<int>(
						destinationParameterValues,
						destinationIdentifier,
						(IEnumerable)untypedParameterValue)
						|| SetEnumerableParameterValue<byte>(
						destinationParameterValues,
						destinationIdentifier,
						(IEnumerable)untypedParameterValue)
						|| SetEnumerableParameterValue<string>(
						destinationParameterValues,
						destinationIdentifier,
						(IEnumerable)untypedParameterValue)))
					{
						// Handled by SetEnumerableParameterValue<T>
					}
					else
					{
						destinationParameterValues[destinationIdentifier] = positionMap[positionKey].ParameterValues[i];
					}
				}
			}
		}

		/// <summary>
		/// Returns false without writing when the current destination value is not an
		/// IEnumerable&lt;T&gt;, so the caller tries the next type. Otherwise a null source element
		/// keeps the destination's element, and each element is converted to T with the invariant
		/// culture; for example, source [null, 3] onto existing [1.5, 2.0] as double gives [1.5,
		/// 3.0]. Lists of different lengths throw.
		/// </summary>
		private static bool SetEnumerableParameterValue<T>(
			DigitalInstrumentValues div,
			ParameterIdentifier identifier,
			IEnumerable valueAsEnumerable)
		{
			var destinationValue = div[identifier] as IEnumerable<T>;
			var destinationValueAsList = destinationValue?.AsReadOnlyList();

			if (destinationValueAsList == null)
			{
				return false;
			}

			var valueAsList = valueAsEnumerable.Cast<object>().AsReadOnlyList();

			if (valueAsList.Count != destinationValueAsList.Count)
			{
				throw new System.InvalidOperationException(
					"The position item must contain the same number of elements as the current parameter value");
			}

			div[identifier] = valueAsList.ZipToArray(
				destinationValueAsList,
				(value, target) => (T)System.Convert.ChangeType(
				value ?? target,
				typeof(T),
				CultureInfo.InvariantCulture));

			return true;
		}
	}
}
