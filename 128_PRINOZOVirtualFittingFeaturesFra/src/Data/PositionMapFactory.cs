using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Framework.Data
{
	public class PositionMapFactory : IPositionMapFactory
	{
		#region -=-=-=-=-=-=-   PRIVATE FIELDS  -=-=-=-=-=-=-

		private const string Nochange = "?";
		private static PositionMapFactory _common;

		#endregion
		#region -=-=-=-=-=-=-   PUBLIC PROPERTIES -=-=-=-=-=-=-
		#region Common

		/// <summary>
		/// Lazily creates one shared instance; the constructor is private so this is the only way
		/// to obtain one.
		/// </summary>
		public static PositionMapFactory Common => ThreadSafe.LazyInit(ref _common, () => new PositionMapFactory());

		#endregion
		#endregion
		#region -=-=-=-=-=-=-    CONSTRUCTORS   -=-=-=-=-=-=-

		private PositionMapFactory()
		{
		}

		#endregion
		#region -=-=-=-=-=-=-   PUBLIC METHODS   -=-=-=-=-=-=-

		public IPositionMap<TPosition> CreateStringBasedPositionMap<TPosition>(PositionMapData positionMapData, IPresetConfiguration presetConfiguration, int? presetIndex)
			where TPosition : StringEnumerationBase, new()
		{
			return CreatePositionMapCommon(StringEnumerationBase.CreateStringPosition<TPosition>, positionMapData, presetIndex, presetConfiguration);
		}

		public IPositionMap<TPosition> CreateNonStringBasedPositionMap<TPosition>(PositionMapData positionMapData, IPresetConfiguration presetConfiguration, int? presetIndex)
			where TPosition : IConvertible
		{
			return CreatePositionMapCommon(ConvertPositionToNonStringPosition<TPosition>, positionMapData, presetIndex, presetConfiguration);
		}

		/// <summary>
		/// Wraps the provided PositionMap in a <see cref="FindBestPositionOverridingPositionMap{TPosition}"/>,
		/// delegating the <see cref="IPositionMap{TPosition}.FindBestPositionForValues(IEnumerable{object})"/> method to the provided Func.
		/// </summary>
		public IPositionMap<TPosition> OverrideFindBestPositionBehavior<TPosition>(IPositionMap<TPosition> originalPositionMap,
			Func<IPositionMap<TPosition>, IEnumerable<object>, TPosition> findBestPositionForValueFunc)
		{
			return new FindBestPositionOverridingPositionMap<TPosition>(originalPositionMap, findBestPositionForValueFunc);
		}

		#endregion
		#region -=-=-=-=-=-=-   PRIVATE METHODS   -=-=-=-=-=-=-

		private static IPositionMap<TPosition> CreatePositionMapCommon<TPosition>(Func<string, TPosition> funcToConvertToPosition, PositionMapData positionMapData, int? presetIndex, IPresetConfiguration presetConfiguration)
		{
			var typedPositionMap = new Dictionary<TPosition, IPositionItem>(positionMapData.Values.Count);

			// Ensure ParameterDefinitions isn't null
			if (positionMapData.ParameterDefinitions == null)
			{
				// The definitions are written back to the data object, so the null case is
				// replaced for every later use of the same instance.
				positionMapData.ParameterDefinitions = new List<PositionMapDataParameter>();
			}

			foreach (var positionMapValue in positionMapData.Values)
			{
				var paramValues = positionMapValue.ParameterValues == null
					? new object[0]
					: positionMapValue.ParameterValues.ZipToArray(positionMapData.ParameterDefinitions, (parameterValueAsString, parameterDefinition) =>
							ConvertStringToTypedParameterValues(
																parameterValueAsString,
																parameterDefinition.ParameterType, 
																parameterDefinition.ParameterName, 
																presetIndex == null ? GetParameterPresetCount(parameterDefinition.ApplicablePreset, presetConfiguration) : 1))
						.Flatten();
				var positionPositionItem = new PositionItem(paramValues, positionMapValue.LabelStringKey, true);
				var convertedPosition = funcToConvertToPosition(positionMapValue.Position);
				// Dictionary.Add throws on a duplicate position, so two entries that convert to
				// the same position fail the whole map.
				typedPositionMap.Add(convertedPosition, positionPositionItem);
			}
			// The identifiers are built from the same definitions in the same order as the values,
			// so each value lines up with its identifier.
			return new PositionMap<TPosition>(CreateParameterIdentifiersForAdjustment(positionMapData.ParameterDefinitions, presetIndex, presetConfiguration).ToArray(), 
											  typedPositionMap);
		}

		/// <summary>
		/// Determines how many parameter values to create based on which preset(s) the parameter applies to.
		/// </summary>
		private static int GetParameterPresetCount(ApplicablePreset applicablePreset, IPresetConfiguration presetConfiguration)
		{
			// The returned count sets how many copies of one value string are produced for the
			// parameter.
			switch (applicablePreset)
			{
				case ApplicablePreset.None:
					return 0;
				case ApplicablePreset.AllPresets:
					return presetConfiguration.ProductPresets.Count;
				case ApplicablePreset.AllFittingPresets:
					return presetConfiguration.FittingPresets.Count;
				case ApplicablePreset.OneParameterPerPreset:
				case ApplicablePreset.OneElementPerPreset:
				case ApplicablePreset.PresetN:
					// These kinds contribute a single value per position.
					return 1;
				default:
					throw new InvalidOperationException("Not able to get preset count with applicable preset: " + applicablePreset);
			}
		}

		private static TPosition ConvertPositionToNonStringPosition<TPosition>(string position)
			where TPosition : IConvertible
		{
			// Only int and bool positions are supported; any other type throws when the first
			// position is converted.
			if (typeof(TPosition) == typeof(int))
			{
				return (TPosition) (object) Convert.ToInt32(position, CultureInfo.InvariantCulture);
			}
			if (typeof(TPosition) == typeof(bool))
			{
				return (TPosition) (object) Convert.ToBoolean(position, CultureInfo.InvariantCulture);
			}
			throw new InvalidOperationException("Do not know how to handle converting Position string data into type: " + typeof(TPosition));
		}

		private static IEnumerable<ParameterIdentifier> CreateParameterIdentifiersForAdjustment(
			IEnumerable<PositionMapDataParameter> positionMapDataParameters,
			int? adjustmentPresetIndex,
			IPresetConfiguration presetConfiguration)
		{
			var parameterIdentifiers = new List<ParameterIdentifier>();
			foreach (var paramDef in positionMapDataParameters)
			{
				// For global adjustments, create the identifiers for all applicable presets
				if (adjustmentPresetIndex == null)
				{
					parameterIdentifiers.AddRange(paramDef.CreateParameterIdentifiersForGlobalAdjustment(
																						presetConfiguration.FittingPresets,
																						presetConfiguration.ProductPresets));
				}
				else
				{
					parameterIdentifiers.Add(
						paramDef.CreateParameterIdentifierForPresetAdjustment(adjustmentPresetIndex.Value));
				}
			}
			return parameterIdentifiers;
		}

		/// <summary>
		/// Converts a strings value to a typed parameter value. According to layout file description each parameter should
		/// be assigned to a type supported by this method.
		/// <para/>
		/// 	NOTE: If paramValueAsString is a '?', then null is always returned.
		/// </summary>
		/// <param name="paramValueAsString"> the value of a parameter as a string. </param>
		/// <param name="paramTypeAsString"> the type of the parameter as a string. </param>
		/// <param name="paramName"> the name of the parameter. Only valid for exception reporting. </param>
		/// <param name="parameterPresetCount"> the number of times the typed value is repeated in the result. </param>
		/// <returns>
		/// an array holding the typed value once, or once per preset when <paramref name="parameterPresetCount"/> is greater than one.
		/// The typed value is of type <see cref="double" /> or <see cref="int" /> or <see cref="uint" /> or <see cref="ulong" /> or
		/// <see cref="byte" /> or <see cref="bool" /> or <see cref="string" />, or in case of type <c>list</c>
		/// a list of any supported type.
		/// </returns>
		private static object[] ConvertStringToTypedParameterValues(string paramValueAsString, string paramTypeAsString,
			string paramName, int parameterPresetCount)
		{
			try
			{
				object typedValue;
				// The type may carry an element type after a colon, e.g. "list:double"; a plain
				// type such as "int" leaves collectionType null.
				var splittedType = paramTypeAsString.Split(':');
				var type = splittedType.First();
				var collectionType = splittedType.Skip(1).FirstOrDefault();

				if (type == "list")
				{
					// List values are comma separated and every element is converted with the
					// element type, so "1.5,2" with "list:double" becomes a list of 1.5 and 2.0.
					typedValue = paramValueAsString.Split(',').Select(elementValueAsString => ConvertParameterElementStringToTypedValue(elementValueAsString, collectionType)).ToList();
				}
				else
				{
					typedValue = ConvertParameterElementStringToTypedValue(paramValueAsString, type);
				}
				// A count of 0 or 1 still yields one value; the same boxed value is repeated
				// otherwise, so 4 product presets give four copies of one object.
				return parameterPresetCount <= 1
						? new[] { typedValue }
						: Enumerable.Repeat(typedValue, parameterPresetCount).ToArray();
			}
			catch (Exception exp)
			{
				// Any conversion failure, including an unknown type, is rethrown with the value,
				// type and parameter name so a bad layout entry can be traced.
				throw new InvalidDataException($"Error converting '{paramValueAsString}' to type {paramTypeAsString} for parameter {paramName}.", exp);
			}
		}

		private static object ConvertParameterElementStringToTypedValue(string paramValueAsString, string paramTypeAsString)
		{
			// A trimmed "?" yields null, meaning this parameter is left unchanged at this
			// position; within a list each element is checked on its own, so "1,?,3" gives 1,
			// null, 3.
			if (paramValueAsString.Trim() == Nochange) { return null; }

			object typedValue;
			// ReSharper disable once SwitchStatementMissingSomeCases
			switch (paramTypeAsString)
			{
				case "double":
					typedValue = Convert.ToDouble(paramValueAsString, CultureInfo.InvariantCulture);
					break;

				case "int":
					typedValue = Convert.ToInt32(paramValueAsString, CultureInfo.InvariantCulture);
					break;

				case "uint":
					typedValue = Convert.ToUInt32(paramValueAsString, CultureInfo.InvariantCulture);
					break;

				case "ulong":
					typedValue = Convert.ToUInt64(paramValueAsString, CultureInfo.InvariantCulture);
					break;

				case "byte":
					typedValue = Convert.ToByte(paramValueAsString, CultureInfo.InvariantCulture);
					break;

				case "bool":
					typedValue = Convert.ToBoolean(paramValueAsString, CultureInfo.InvariantCulture);
					break;

				case "string":
					typedValue = paramValueAsString;
					break;

				default:
					throw new InvalidOperationException(
						"FeatureDataConverter does not know how to handle parameter type: " + paramTypeAsString);
			}
			return typedValue;
		}

		#endregion
	}
}
