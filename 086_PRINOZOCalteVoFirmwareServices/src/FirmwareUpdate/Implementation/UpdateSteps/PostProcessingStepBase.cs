/*
 * Turns the rules of a ProcessorPath into the parameter values that a derived post-processing step
 * writes to the target device. Either protected method runs a fixed pipeline on one new value
 * collection: fixed values from ParametersToSet, then element edits to list-valued parameters from
 * MultiElementParametersToSet, then provider defaults for every rule marked to use parameter set
 * values, then ParameterCalculations, then the telecoil tone adjustment. Each rule must first pass
 * its ParameterFilter, which compares the configuration's family, style and matrix and, when
 * asked, the RF region read from the device. Stages that use CopyTo replace values written by
 * earlier stages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
	public abstract class PostProcessingStepBase : FirmwareUpdateStepBase, IPostProcessingStep
	{
		/// <summary>
		/// The rules read by every stage of the pipeline; the constructor guarantees it is not
		/// null.
		/// </summary>
		private readonly ProcessorPath _processorDataPath;

		/// <summary>
		/// Recovery may skip post-processing, and progress is reported as PostProcessing, unless a
		/// derived step overrides these.
		/// </summary>
		public override bool CanBeSkippedOnRecovery { get; } = true;
		public override FirmwareUpdateProgress? Progress { get; } = FirmwareUpdateProgress.PostProcessing;

		protected PostProcessingStepBase(ProcessorPath processorDataPath)
		{
			_processorDataPath = processorDataPath.ThrowIfNull(nameof(processorDataPath));
		}

		/// <summary>
		/// When a model is given, the defaults for rules that use parameter set values come from
		/// GetDigitalParameterSetValues; with a null model they come from the anchored lookup, just
		/// as in the anchored variant.
		/// </summary>
		protected Task<DigitalInstrumentValues> GetDigitalTargetParameterValueChangesAsync(
			IReadOnlyList<int> availablePresetIndices,
			IHearingAidConfiguration hearingAidConfiguration,
			IParameterSetValueProvider parameterDefaultsValueProvider,
			ITargetDeviceParameterValueSource parameterValueSource,
			FirmwareConfigurationVersion targetConfigurationVersion,
			IElectroAcousticModel targetElectroAcousticModel = null)
		{
			return GetTargetParameterValueChangesAsync<DigitalInstrumentValues>(availablePresetIndices, hearingAidConfiguration, parameterDefaultsValueProvider, parameterValueSource, targetConfigurationVersion, targetElectroAcousticModel);
		}

		/// <summary>
		/// Passes no electro-acoustic model, so the defaults always come from
		/// GetAnchoredParameterSetValues.
		/// </summary>
		protected Task<AnchoredInstrumentValues> GetAnchoredTargetParameterValueChangesAsync(
			IReadOnlyList<int> availablePresetIndices,
			IHearingAidConfiguration hearingAidConfiguration,
			IParameterSetValueProvider parameterDefaultsValueProvider,
			ITargetDeviceParameterValueSource parameterValueSource,
			FirmwareConfigurationVersion targetConfigurationVersion)
		{
			return GetTargetParameterValueChangesAsync<AnchoredInstrumentValues>(availablePresetIndices, hearingAidConfiguration, parameterDefaultsValueProvider, parameterValueSource, targetConfigurationVersion);
		}

		/// <summary>
		/// availablePresetIndices must be non-empty, although only the telecoil stage reads it. The
		/// order of the stages matters: the defaults stage inserts with Add, while the
		/// multi-element, calculation and telecoil stages overwrite existing identifiers through
		/// CopyTo.
		/// </summary>
		private async Task<T> GetTargetParameterValueChangesAsync<T>(
			IReadOnlyList<int> availablePresetIndices,
			IHearingAidConfiguration configuration,
			IParameterSetValueProvider parameterDefaultsValueProvider,
			ITargetDeviceParameterValueSource parameterValueSource,
			FirmwareConfigurationVersion targetConfigurationVersion,
			IElectroAcousticModel targetElectroAcousticModel = null)
			where T : InstrumentValues, new()
		{
			availablePresetIndices.ThrowIfNullOrEmpty(nameof(availablePresetIndices));

			int family = configuration.LegacyProductFamilyId;
			string matrix = configuration.Matrix.ToString();
			int style = (int)configuration.Style;

			List<ParameterIdentifier> unknownParameters = new List<ParameterIdentifier>();

			T targetParameterValues = new T();

			// Update the discrete known parameters from the PSM

			await SetTargetParameterValuesAsync(parameterValueSource, _processorDataPath, family, style, matrix, unknownParameters, targetParameterValues).ConfigureAwait(false);

			// Write Multi Element Parameters to target parameter collection
			await SetTargetMultiElementParametersAsync(parameterValueSource, _processorDataPath, family, style, matrix, unknownParameters, targetParameterValues).ConfigureAwait(false);

			// Update the missing parameters with values from the PSM (if not calculated)
			if (unknownParameters.Any())
			{
				// Defaults are fetched in one call for every identifier that the first two stages
				// collected. Those identifiers carry the bare name, with no preset.
				InstrumentValues unknownParameterValues;

				// The presence of a model chooses the lookup, not the requested result type T.
				if (targetElectroAcousticModel == null)
				{
					unknownParameterValues = parameterDefaultsValueProvider.GetAnchoredParameterSetValues(unknownParameters, targetConfigurationVersion);
				}
				else
				{
					unknownParameterValues = parameterDefaultsValueProvider.GetDigitalParameterSetValues(unknownParameters, targetConfigurationVersion, targetElectroAcousticModel, null);
				}

				foreach (var item in unknownParameterValues)
				{
					// Add inserts rather than assigning through the indexer, so the defaults sit
					// alongside the values already set by the first two stages.
					targetParameterValues.Add(item);
				}
			}

			// Process parameter calculations
			if (_processorDataPath.ParameterCalculations != null && _processorDataPath.ParameterCalculations.Count > 0)
			{
				// Calculated values replace any value already stored under the same identifier,
				// including the defaults added above.
				CopyTo(await ProcessParameterCalculationsAsync(parameterValueSource, _processorDataPath).ConfigureAwait(false), targetParameterValues);
			}

			// Handle telecoil indicator tone for Galteto1
			await HandleTelecoilIndicatorForGalteto1Async(availablePresetIndices, parameterValueSource, targetConfigurationVersion, family, targetParameterValues).ConfigureAwait(false);

			return targetParameterValues;
		}

		/// <summary>
		/// On Galteto1 with family 758 or 759, copies the level of the indicator tone at index 0 onto
		/// the first telecoil memory, so that memory keeps the tone level of the source device.
		/// Memory 0 as the telecoil memory is treated the same as no telecoil memory and nothing is
		/// written.
		/// </summary>
		private static async Task HandleTelecoilIndicatorForGalteto1Async(IReadOnlyList<int> availableParameterIndices, ITargetDeviceParameterValueSource targetParameterSource,
			FirmwareConfigurationVersion targetFirmwareConfigVersion, int family, InstrumentValues targetParameterValues)
		{
			// applies to galteto1 products only
			if (targetFirmwareConfigVersion.FirmwarePlatform == FirmwarePlatform.Mersenne)
			{
				// setting only for TWO hardware
				if ((family == 758) || (family == 759))
				{
					// are our target device's memory environment settings for index 0 and its' tone indicator settings on index 2
					// check all memories for settings applying to environment telecoil to determine an index where the environment is set
					// to telecoil and has a tone level unequal to 0
					int targetIndex = await GetMemoryIndexForTelecoilAsync(availableParameterIndices, targetParameterSource).ConfigureAwait(false);

					//if target indicator memory environment is telecoil then write the source indicator tone settings to target indicator tone
					if (targetIndex != 0)
					{
						var values = new DigitalInstrumentValues();

						// The whole Tone parameter is preferred and the separate level parameter
						// is the fallback. If neither exists at index 0, values stays empty and
						// CopyTo changes nothing.
						if (targetParameterSource.AvailableParameters.Contains(new ParameterIdentifier("MemoryChangeIndicatorTone", 0)))
						{
							var sourceToneValue = await targetParameterSource.ReadValueAsync<Tone>(new ParameterIdentifier("MemoryChangeIndicatorTone", 0)).ConfigureAwait(false);
							// The tone already stored in the telecoil memory is read, so only its
							// Level changes. Example: with presets 0, 1 and 2, where preset 2 has
							// environment 12, targetIndex is 2 and the level from index 0 is
							// written into index 2.
							var toneValue = await targetParameterSource.ReadValueAsync<Tone>(new ParameterIdentifier("MemoryChangeIndicatorTone", targetIndex)).ConfigureAwait(false);
							toneValue.Level = sourceToneValue.Level;

							values.Add(new ParameterIdentifier("MemoryChangeIndicatorTone", targetIndex), toneValue);
						}
						else if (targetParameterSource.AvailableParameters.Contains(new ParameterIdentifier("MemoryChangeIndicatorToneLevel", 0)))
						{
							// Only the level exists here: the value read at index 0 is stored
							// under targetIndex.
							var toneLevelValue = await targetParameterSource.ReadValueAsync<double>(new ParameterIdentifier("MemoryChangeIndicatorToneLevel", 0)).ConfigureAwait(false);
							values.Add(new ParameterIdentifier("MemoryChangeIndicatorToneLevel", targetIndex), toneLevelValue);
						}
						// Overwrites any value that an earlier stage put under the same
						// identifier.
						CopyTo(values, targetParameterValues);
					}
				}
			}
		}

		/// <summary>
		/// For each rule that passes its filter, either queues the bare name for defaults or edits
		/// single elements of a list-valued device parameter and copies the whole edited list into
		/// the result. The preset is part of the identifier only when it is zero or more.
		/// </summary>
		private static async Task SetTargetMultiElementParametersAsync(ITargetDeviceParameterValueSource targetParameterSource, ProcessorPath processorDataPath,
			int family, int style, string matrix,
			List<ParameterIdentifier> psmParameters,
			InstrumentValues targetParameterValues)
		{
			foreach (var parameterCollection in processorDataPath.MultiElementParametersToSet)
			{
				var includeTargetParameter = await CheckParameterAsync(targetParameterSource, parameterCollection.ParameterFilter, family, style, matrix).ConfigureAwait(false);
				if (includeTargetParameter)
				{
					if (parameterCollection.UseParameterSetValue)
					{
						psmParameters.Add(new ParameterIdentifier(parameterCollection.TargetParameterName));
					}
					else
					{
						ParameterIdentifier paramIdentifier;
						if (parameterCollection.Preset >= 0)
						{
							paramIdentifier = new ParameterIdentifier(parameterCollection.TargetParameterName, parameterCollection.Preset);
						}
						else
						{
							paramIdentifier = new ParameterIdentifier(parameterCollection.TargetParameterName);
						}

						// check for parameter on the target
						// if there -> read in the value and update the index based on the source value
						// write the value to the index
						var readValues = await targetParameterSource.ReadValuesAsync(new[] { paramIdentifier }).ConfigureAwait(false);
						// The value is read before this check. When the device lacks the
						// identifier, nothing is copied and the rule has no effect.
						if (targetParameterSource.Contains(paramIdentifier))
						{
							foreach (var element in parameterCollection.ParameterElements)
							{
								// The stored value must be a List of bool, int or double, and each
								// element's text is parsed to that list's type. For example, "yes"
								// for a bool list throws a mismatch error.
								var boolArray = readValues[paramIdentifier] as List<bool>;
								var intArray = readValues[paramIdentifier] as List<int>;
								var doubleArray = readValues[paramIdentifier] as List<double>;

								if (boolArray != null)
								{
									if (bool.TryParse(element.SourceValue, out bool sourceBoolValue))
									{
										WriteValue(boolArray, paramIdentifier, element.Index, sourceBoolValue);
									}
									else
									{
										ThrowMismatchException<bool>(paramIdentifier, element.Index);
									}
								}
								else if (intArray != null)
								{
									// Invariant culture with NumberStyles.Any, so "1,000" reads as
									// 1000 whatever the machine's culture is.
									if (int.TryParse(element.SourceValue, NumberStyles.Any, CultureInfo.InvariantCulture, out int sourceIntValue))
									{
										WriteValue(intArray, paramIdentifier, element.Index, sourceIntValue);
									}
									else
									{
										ThrowMismatchException<int>(paramIdentifier, element.Index);
									}
								}
								else if (doubleArray != null)
								{
									if (double.TryParse(element.SourceValue, NumberStyles.Any, CultureInfo.InvariantCulture, out double sourceDoubleValue))
									{
										WriteValue(doubleArray, paramIdentifier, element.Index, sourceDoubleValue);
									}
									else
									{
										ThrowMismatchException<double>(paramIdentifier, element.Index);
									}
								}
								else
								{
									// Any other value type throws, which aborts the whole
									// pipeline.
									throw new InvalidOperationException("Unsupported parameter type " + element.SourceValue);
								}
							}

							// write values to target params
							CopyTo(readValues, targetParameterValues);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes each filtered fixed value as a bool or a double under the rule's target name. The
		/// preset is part of the identifier only when it is zero or more.
		/// </summary>
		private static async Task SetTargetParameterValuesAsync(ITargetDeviceParameterValueSource targetParameterSource, ProcessorPath processorDataPath,
			int family, int style, string matrix,
			List<ParameterIdentifier> psmParameters,
			InstrumentValues targetParameterValues)
		{
			foreach (var parameter in processorDataPath.ParametersToSet)
			{
				var includeTargetParameter = await CheckParameterAsync(targetParameterSource, parameter.ParameterFilter, family, style, matrix).ConfigureAwait(false);
				if (includeTargetParameter)
				{
					if (parameter.UseParameterSetValue)
					{
						psmParameters.Add(new ParameterIdentifier(parameter.TargetParameterName));
					}
					else
					{
						ParameterIdentifier paramIdentifier = parameter.Preset >= 0
							? new ParameterIdentifier(parameter.TargetParameterName, parameter.Preset)
							: new ParameterIdentifier(parameter.TargetParameterName);

						// A text that parses as a double is stored as a double. "true" becomes a
						// bool, "1" and "0.5" become doubles, and any other text throws below.
						var isBool = bool.TryParse(parameter.SourceValue, out bool sourceBoolValue);
						var isDouble = double.TryParse(parameter.SourceValue, NumberStyles.Any, CultureInfo.InvariantCulture, out double sourceValue);
						if (isBool || isDouble)
						{
							// An identifier already present is replaced only when
							// HasParameterFiltersAsync reports a matching filter, so a rule
							// without a filter keeps the earlier value. A new identifier is added
							// whatever the filter.
							if (targetParameterValues.ContainsKey(paramIdentifier))
							{
								if (await HasParameterFiltersAsync(targetParameterSource, parameter.ParameterFilter, family, style, matrix).ConfigureAwait(false))
								{
									if (isDouble)
									{
										targetParameterValues[paramIdentifier] = sourceValue;
									}
									else
									{
										targetParameterValues[paramIdentifier] = sourceBoolValue;
									}
								}
							}
							else
							{
								if (isDouble)
								{
									targetParameterValues.Add(paramIdentifier, sourceValue);
								}
								else
								{
									targetParameterValues.Add(paramIdentifier, sourceBoolValue);
								}
							}
						}
						else
						{
							throw new InvalidOperationException("Unsupported parameter type " + parameter.SourceValue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each calculation reads its inputs by bare name and converts each to a double with
		/// invariant culture. The inputs are keyed by their Index, then Equation is evaluated, and
		/// the result is stored under the target name without a preset. Two inputs with the same
		/// Index make Dictionary.Add throw.
		/// </summary>
		private static async Task<DigitalInstrumentValues> ProcessParameterCalculationsAsync(ITargetDeviceParameterValueSource targetParameterSource,
			ProcessorPath processorDataPath)
		{
			var calculatedValues = new DigitalInstrumentValues();
			foreach (var parameterCalculation in processorDataPath.ParameterCalculations)
			{
				var inputValues = new Dictionary<int, double>(parameterCalculation.ParameterInputs.Count);
				var targetParameterName = parameterCalculation.TargetParameterName;

				foreach (var parameterInput in parameterCalculation.ParameterInputs)
				{
					var sourceParameterName = parameterInput.SourceParameterName;
					var parameterIdentifiers = new List<ParameterIdentifier>();
					var parameterIdentifier = new ParameterIdentifier(sourceParameterName);
					parameterIdentifiers.Add(parameterIdentifier);

					var valuesVersionDependent = await targetParameterSource.ReadValuesAsync(parameterIdentifiers).ConfigureAwait(false);
					double sourceParameterValue = Convert.ToDouble(valuesVersionDependent[parameterIdentifier], CultureInfo.InvariantCulture);
					inputValues.Add(parameterInput.Index, sourceParameterValue);
				}

				var equation = new Equation(parameterCalculation.Equation, inputValues);

				calculatedValues.Add(new ParameterIdentifier(targetParameterName), equation.Evaluate());
			}

			return calculatedValues;
		}

		/// <summary>
		/// Always throws. Callers use it as the failure branch when a text does not parse to the
		/// list's element type.
		/// </summary>
		private static void ThrowMismatchException<T>(ParameterIdentifier identifier, int index)
		{
			throw new InvalidOperationException(FormattableString.Invariant($"Mismatching types for Parameter {identifier.Name} index {index} to type {typeof(T).Name}."));
		}

		private static void WriteValue<T>(IList<T> parameterValues, ParameterIdentifier param, int index, T value)
		{
			// Valid indices run from 0 to Count - 1. With Count 3, index 3 or -1 throws instead of
			// growing the list.
			if (index < 0 || index > parameterValues.Count - 1)
			{
				throw new InvalidOperationException(FormattableString.Invariant($"Parameter {param.Name} index {index} out of range {parameterValues.Count} of parameter."));
			}

			parameterValues[index] = value;
		}

		/// <summary>
		/// Returns true for a null filter or for one whose lists are all null or empty. Each
		/// non-empty list reassigns the result, so the last non-empty list checked (family, style,
		/// matrix, then RF profile) decides.
		/// </summary>
		private static async Task<bool> CheckParameterAsync(
			ITargetDeviceParameterValueSource targetParameterSource,
			ParameterFilter parameterFilter,
			int family,
			int style,
			string matrix)
		{
			bool includeTargetParameter = true;
			if (parameterFilter != null)
			{
				if (parameterFilter.ProductFamilyFilters != null && parameterFilter.ProductFamilyFilters.Count > 0)
				{
					includeTargetParameter = parameterFilter.ProductFamilyFilters.Contains(family);
				}
				if (parameterFilter.StyleFilters != null && parameterFilter.StyleFilters.Count > 0)
				{
					includeTargetParameter = parameterFilter.StyleFilters.Contains(style);
				}
				if (parameterFilter.MatrixFilters != null && parameterFilter.MatrixFilters.Count > 0)
				{
					includeTargetParameter = parameterFilter.MatrixFilters.Contains(matrix);
				}
				if (parameterFilter.RfProfileFilters != null && parameterFilter.RfProfileFilters.Count > 0)
				{
					// The RF region is derived from the first byte of WI_DiscoveryChan1 as stored
					// on the device.
					var rfChannelList = await targetParameterSource.ReadValueAsync<List<byte>>(new ParameterIdentifier("WI_DiscoveryChan1")).ConfigureAwait(false);
					int rfProfile = Convert.ToInt32(rfChannelList[0]);

					includeTargetParameter = parameterFilter.RfProfileFilters.Contains(GetRfRegion(rfProfile));
				}
			}

			return includeTargetParameter;
		}

		/// <summary>
		/// Runs the same checks as CheckParameterAsync but starts from false, so a null filter or
		/// all-empty lists return false. An RF list that is null or empty keeps the result of the
		/// earlier checks.
		/// </summary>
		private static async Task<bool> HasParameterFiltersAsync(
			ITargetDeviceParameterValueSource targetParameterSource,
			ParameterFilter parameterFilter,
			int family,
			int style,
			string matrix)
		{
			bool isFiltered = false;
			if (parameterFilter != null)
			{
				if (parameterFilter.ProductFamilyFilters != null && parameterFilter.ProductFamilyFilters.Count > 0)
				{
					isFiltered = parameterFilter.ProductFamilyFilters.Contains(family);
				}
				if (parameterFilter.StyleFilters != null && parameterFilter.StyleFilters.Count > 0)
				{
					isFiltered = parameterFilter.StyleFilters.Contains(style);
				}
				if (parameterFilter.MatrixFilters != null && parameterFilter.MatrixFilters.Count > 0)
				{
					isFiltered = parameterFilter.MatrixFilters.Contains(matrix);
				}
				if (parameterFilter.RfProfileFilters != null && parameterFilter.RfProfileFilters.Count > 0)
				{
					var rfChannelList = await targetParameterSource.ReadValueAsync<List<byte>>(new ParameterIdentifier("WI_DiscoveryChan1")).ConfigureAwait(false);
					if (rfChannelList != null && rfChannelList.Count > 0)
					{
						int rfProfile = Convert.ToInt32(rfChannelList[0]);

						isFiltered = parameterFilter.RfProfileFilters.Contains(GetRfRegion(rfProfile));
					}
				}
			}

			return isFiltered;
		}

		/// <summary>
		/// Only the two listed values map to their own region names; every other value maps to
		/// "US".
		/// </summary>
		private static string GetRfRegion(int rfProfile)
		{
			switch (rfProfile)
			{
			case 0xE2:
				return "EU";
			case 0x1AE:
				return "KO";
			default:
				return "US";
			}
		}

		/// <summary>
		/// Scans the presets in the given order and returns the first one whose
		/// MDA_MemoryEnvironment is a telecoil environment. Presets without that parameter are
		/// skipped, and 0 is returned when no preset matches.
		/// </summary>
		private static async Task<int> GetMemoryIndexForTelecoilAsync(IReadOnlyList<int> availablePresetIndices, ITargetDeviceParameterValueSource parameterSource)
		{
			foreach (var index in availablePresetIndices)
			{
				ParameterIdentifier environmentParameterId = new ParameterIdentifier("MDA_MemoryEnvironment", index);
				if (parameterSource.Contains(environmentParameterId))
				{
					var targetEnvironment = await parameterSource.ReadValueAsync<uint>(environmentParameterId).ConfigureAwait(false);
					if (IsTelecoilMemoryEnvironment(targetEnvironment))
					{
						return index;
					}
				}
			}

			return 0;
		}

		private static bool IsTelecoilMemoryEnvironment(uint environment)
		{
			switch (environment)
			{
			case 9:     // ME_QETM_Telecoil
			case 12:    // ME_QETM_RoomTelecoil
			case 13:    // ME_QET_TelecoilIndependent
			case 30:    // ME_QET_RoomTelecoilIndependent
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Assigns through the indexer, so existing keys are replaced and new keys are added.
		/// </summary>
		private static void CopyTo(InstrumentValues source, InstrumentValues target)
		{
			foreach (var keyValuePair in source)
			{
				target[keyValuePair.Key] = keyValuePair.Value;
			}
		}
	}
}
