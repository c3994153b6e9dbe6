/*
 * Builds the environments feature from a factory context. After checking the required context
 * members, it turns each product preset index into a preset whose environment dropdown is a
 * position map built from the "Environment" adjustment data. Auto-streaming and speech-playback
 * presets get a Streaming/Disabled map. Mobile presets get a patient entry plus Disabled. All
 * others get the full map, minus any "Streaming" entry when the exclusion key is present. On
 * Piccolo firmware the map's best-position lookup is swapped for a match on the memory-environment
 * parameter, and presets are built lazily as the sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments.Implementation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using IPositionMapFactory = PRINOZO.VirtualFitting.Features.Framework.Data.IPositionMapFactory;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.VirtualFitting.Features.Environments.Factory
{
	public class EnvironmentsFeatureFactory : FeatureFactory
	{
		/// <summary>
		/// Only the presence of this key in the adjustment data dictionary matters; its value is
		/// never read.
		/// </summary>
		private const string StreamingExcludedFromProfessionalMemoryKey = "IsStreamingaExcludedFromProfessionalMemory";

		public const string EnvironmentsFeatureKey = "Environments";
		public const string EnvironmentAdjustmentKey = "Environment";

		public override bool IsComponentSupportedFor(FeatureFactoryContext context)
		{
			// A null context or null dictionary yields false instead of throwing.
			return context?.FeatureDataDictionary?.ContainsKey(EnvironmentsFeatureKey) ?? false;
		}

		public override Type ComponentType => typeof(IEnvironmentsFeature);

		public override object CreateComponent(FeatureFactoryContext context)
		{
			context.ThrowIfNull(nameof(context));

			var positionMapFactory = context.PositionMapFactory;
			positionMapFactory.ThrowIfNull(nameof(positionMapFactory));
			var presetConfiguration = context.PresetConfiguration;
			presetConfiguration.ThrowIfNull(nameof(presetConfiguration));
			var productPresets = presetConfiguration.ProductPresets;
			productPresets.ThrowIfNull(nameof(productPresets));

			// The indexer assumes the key exists, which IsComponentSupportedFor is what confirms.
			var environmentsContext = context.FeatureDataDictionary[EnvironmentsFeatureKey];
			var adjustmentFactory = context.AdjustmentFactory;
			adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
			// True only when the EarToEarControl bit is set in the capabilities flags.
			var supportsEarToEarControl = context.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.EarToEarControl);

			var options = context.FactoryOptions.Environments;

			// The product preset collection doubles as the sequence of preset indexes.
			var featurePresets = CreateFeaturePresets(
				productPresets, 
				positionMapFactory, 
				environmentsContext, 
				presetConfiguration, 
				adjustmentFactory,
				supportsEarToEarControl,
				options.AllowBinauralPartnerToBeNull,
				context.HearingAidConfiguration.CrosDeviceType,
				context.Logger,
				context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo());

			// The feature receives the deferred sequence, so presets are created when it
			// enumerates them.
			return new EnvironmentsFeature(featurePresets, context.Logger);
		}

		private static IEnumerable<IEnvironmentsFeaturePreset> CreateFeaturePresets(IEnumerable<int> presetIndexes,
			IPositionMapFactory positionMapFactory, FeatureData environmentsContext, IPresetConfiguration presetConfiguration,
			IAdjustmentFactory adjustmentFactory, bool supportsEarToEarControl, bool allowBinauralPartnerToBeNull,
			CrosDeviceType crosDeviceType, Logger logger, bool isPiccolo)
		{
			// Select is deferred, so every enumeration builds new presets and new position maps.
			return presetIndexes.Select(presetIndex => CreateEnvironmentsFeaturePreset(presetIndex, positionMapFactory,
				environmentsContext, presetConfiguration, adjustmentFactory, supportsEarToEarControl, allowBinauralPartnerToBeNull, 
				crosDeviceType, logger, isPiccolo));
		}

		private static IEnvironmentsFeaturePreset CreateEnvironmentsFeaturePreset(int presetIndex,
			IPositionMapFactory positionMapFactory, FeatureData environmentsContext, IPresetConfiguration presetConfiguration,
			IAdjustmentFactory adjustmentFactory, bool supportsEarToEarControl, bool allowBinauralPartnerToBeNull,
			CrosDeviceType crosDeviceType, Logger logger, bool isPiccolo)
		{
			IPositionMap<EnvironmentName> environmentPositionMap;

			// Unfiltered map data. The auto-streaming and mobile branches rebuild from this; only
			// the final else branch uses the filtered context.
			var environmentPositionMapData = environmentsContext.AdjustmentDataDictionary[EnvironmentAdjustmentKey].PositionMapData;
			FeatureData environmentsContextCorrectedForNonStreamingPartner;

			var hideStreamingFromProMemoryFeatureFlag = "FALSE";

			// With the flag fixed at "FALSE", this is false, so the filtering below depends only
			// on the exclusion key.
			var isHideStreaming = hideStreamingFromProMemoryFeatureFlag!= null && hideStreamingFromProMemoryFeatureFlag.ToUpperInvariant() == "TRUE";

			// The replacement FeatureData carries only the Environment adjustment; no other
			// adjustment from the original dictionary is copied.
			if (environmentsContext.AdjustmentDataDictionary.ContainsKey(StreamingExcludedFromProfessionalMemoryKey) &&
				!isHideStreaming)
			{
				// the non-streaming HA environment should show normal and disabled, but not streaming.
				environmentsContextCorrectedForNonStreamingPartner = new FeatureData
				{
					AdjustmentDataDictionary = new Dictionary<string, AdjustmentData>()
				};
				var environmentAdjustment = environmentsContext.AdjustmentDataDictionary[EnvironmentAdjustmentKey];
				var environmentAdjustmentCorrectedForNonStreamingPartner = new AdjustmentData
				{
					Name = environmentAdjustment.Name,
					AdjustmentTemplateName = environmentAdjustment.AdjustmentTemplateName,
					CreateBasedOnProductChannels = environmentAdjustment.CreateBasedOnProductChannels,
					PositionMapData = new PositionMapData
					{
						ParameterDefinitions = environmentAdjustment.PositionMapData.ParameterDefinitions,
						Values = new List<PositionMapDataValue>()
					}
				};

				// Keeps the original order and drops only entries whose Position equals
				// "Streaming" exactly (ordinal, case-sensitive).
				foreach (var value in environmentAdjustment.PositionMapData.Values)
				{
					if (value.Position != "Streaming")
					{
						environmentAdjustmentCorrectedForNonStreamingPartner.PositionMapData.Values.Add(value);
					}
				}

				environmentsContextCorrectedForNonStreamingPartner.AdjustmentDataDictionary.Add(EnvironmentAdjustmentKey, environmentAdjustmentCorrectedForNonStreamingPartner);
			}
			else
			{
				environmentsContextCorrectedForNonStreamingPartner = environmentsContext;
			}

			// The null-conditional plus "== true" treats a missing AutoStreamingPresets list as
			// "not auto-streaming".
			if (presetConfiguration.AutoStreamingPresets?.Contains(presetIndex) == true || presetConfiguration[presetIndex].IsInputReferredSpeechPlayback)
			{
				// easy way to get a dropdown with ONLY 2 options.  Technically I think "streaming" IS the partner setting for non-streaming preset,
				// similar to bin/non-bin batch presets, so it probably doesn't make sense to force this into an environment instead of a batch properties.
				environmentPositionMapData = new PositionMapData
				{
					ParameterDefinitions = environmentPositionMapData.ParameterDefinitions,
					Values = new List<PositionMapDataValue>
					{
						GetPositionMapDataValueForEnvironment(environmentPositionMapData, EnvironmentName.Streaming),
						GetPositionMapDataValueForEnvironment(environmentPositionMapData, EnvironmentName.Disabled)
					}
				};
				environmentPositionMap = positionMapFactory.CreateStringBasedPositionMap<EnvironmentName>(environmentPositionMapData, presetConfiguration, presetIndex);
				// Returning here means this preset type skips the Piccolo override and gets
				// neither the ear-to-ear flag nor allowBinauralPartnerToBeNull.
				return new AutoStreamingEnvironmentsFeaturePreset(presetIndex, environmentPositionMap, adjustmentFactory, crosDeviceType, logger);
			}
			else if (presetConfiguration.MobilePresets.Contains(presetIndex))
			{
				// this special case is useful if you want to define patient at 0 dB EQ instead of normal which can easily conflict with some part of the 
				// dropdown from using an equalization curve that has an offset defined (typically 40dB).

				var normalEnv = environmentPositionMapData.Values.Single(value => value.Position == EnvironmentName.Normal.Name);
				// Single throws if Normal is absent or appears twice in the data.
				environmentPositionMapData = new PositionMapData
				{
					ParameterDefinitions = environmentPositionMapData.ParameterDefinitions,
					Values = new List<PositionMapDataValue>
					{
						new PositionMapDataValue
						{
							// The patient position reuses Normal's parameter values under its own
							// label, so both names map to identical parameters.
							Position = EnvironmentName.PatientConfigured.Name,
							ParameterValues = normalEnv.ParameterValues,
							LabelStringKey = "Adjustment_Environment_Patient"
						},
						GetPositionMapDataValueForEnvironment(environmentPositionMapData, EnvironmentName.Disabled)
					}
				};
				// This map holds only the patient entry and Disabled; Normal itself is not
				// offered.
				environmentPositionMap = positionMapFactory.CreateStringBasedPositionMap<EnvironmentName>(environmentPositionMapData, presetConfiguration, presetIndex);
			}
			else
			{
				environmentPositionMap = CreateEnvironmentPositionMap(positionMapFactory, 
					environmentsContextCorrectedForNonStreamingPartner, presetConfiguration, presetIndex);
			}

			if (isPiccolo)
			{
				// The wrapped map resolves positions from parameter values through
				// EnvironmentFindBestPositionOverride.
				environmentPositionMap = positionMapFactory.OverrideFindBestPositionBehavior<EnvironmentName>(environmentPositionMap, EnvironmentFindBestPositionOverride);
			}

			return new EnvironmentsFeaturePreset(presetIndex, environmentPositionMap, adjustmentFactory, supportsEarToEarControl, crosDeviceType, logger, allowBinauralPartnerToBeNull);
		}

		private static PositionMapDataValue GetPositionMapDataValueForEnvironment(PositionMapData environmentPositionMapData, EnvironmentName environmentName)
		{
			// Single throws InvalidOperationException when the environment has no entry or more
			// than one.
			return environmentPositionMapData.Values.Single(value => value.Position == environmentName.Name);
		}

		private static IPositionMap<EnvironmentName> CreateEnvironmentPositionMap(IPositionMapFactory positionMapFactory,
			FeatureData environmentsContext, IPresetConfiguration presetConfiguration, int presetIndex)
		{
			// This overload finds the Environment adjustment inside the FeatureData itself, using
			// the key.
			return positionMapFactory.CreateStringBasedPositionMap<EnvironmentName>(environmentsContext, EnvironmentAdjustmentKey, presetConfiguration, presetIndex);
		}

		/// <summary>
		/// Matches only on the memory-environment parameter and ignores all others. Example: if
		/// that parameter sits at index 1 and paramValues[1] is 3, and the ordered positions carry
		/// A=0, B=3, C=3, the result is B. With no match, the result is A.
		/// </summary>
		public static EnvironmentName EnvironmentFindBestPositionOverride(IPositionMap<EnvironmentName> positionMap, IEnumerable<object> paramValues)
		{
			// goal is to remove Tele/Loop, but this should generalize to other cases too where we just want "the best" matching environment type.

			var paramIndex = positionMap.GetParameterIndex(ManufacturerDataArea.Mda.MemoryEnvironments);
			// Convert.ToInt32 with the invariant culture accepts both boxed numbers and numeric
			// strings.
			var environmentId = Convert.ToInt32(paramValues.ElementAt(paramIndex), System.Globalization.CultureInfo.InvariantCulture);

			// FirstOrDefault returns null on no match, so the fallback is the first ordered
			// position; First throws if the map has no positions.
			return positionMap.OrderedPositions.FirstOrDefault(pos => Convert.ToInt32(positionMap[pos].ParameterValues[paramIndex], System.Globalization.CultureInfo.InvariantCulture) == environmentId) ?? 
				positionMap.OrderedPositions.First();
		}
	}
}
