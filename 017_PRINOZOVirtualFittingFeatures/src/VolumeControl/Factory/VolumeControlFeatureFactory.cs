/*
 * Builds the volume control feature from the "Volume Control" feature data. CreateComponent first
 * creates position maps for the adjustments that are present, narrowed by three constructor flags,
 * then builds one preset object per mobile preset. It then picks one feature kind in a fixed
 * order: variable range when a digital rotary range map exists, adjustable attenuation when an
 * attenuation limit map exists, fixed range when StepSize data exists, and TruLink-only otherwise.
 * Each kind receives a delegate that builds its gain steps calculator from the finished feature's
 * own adjustments.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.VolumeControl.Implementation;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Factory
{
	public class VolumeControlFeatureFactory : FeatureFactory
	{
		/// <summary>
		/// Key that both the support check and creation look up in the context's feature data
		/// dictionary.
		/// </summary>
		public const string VolumeControlFeatureDataKey = "Volume Control";

		public const string GainAdjustmentName = "Gain";
		public const string GainPerPresetAdjustmentName = "GainPerPreset";
		private const string ReferenceTestGainAdjustmentName = "ReferenceTestGain";
		private const string ReserveGainAdjustmentName = "ReserveGain";
		private const string StepSizeAdjustmentName = "StepSize";
		private const string VolumeControlTableMinIndexAdjustmentName = "VolumeControlTableMinIndex";
		private const string AttenuationLimitAdjustmentName = "AttenuationLimit";
		private const string DigitalVolumeControlRangeAdjustmentName = "DigitalVolumeControlRange";
		private const string MinimumGainAdjustmentName = "CurrentMinimumGain";
		private const string MaximumGainAdjustmentName = "CurrentMaximumGain";
		private const string DynamicReserveGainAdjustmentName = "DynamicReserveGain";
		private const string IsResetVolumeOnPresetChangeEnabledAdjustmentName = "IsResetVolumeOnPresetChangeEnabled";
		private const string FunctionsLikeDigitalRotaryAdjustmentName = "FunctionsLikeDigitalRotary";

		/// <summary>
		/// Read from the feature data's capabilities as a string, not as an adjustment. Only the
		/// variable range feature uses it.
		/// </summary>
		private const string AllowsSevenVolumeControlGainPositionsName = "AllowsSevenVolumeControlGainPositions";

		/// <summary>
		/// Limit flags narrow which position maps are built. With no flag set, every map is
		/// attempted. With any flag set, only the maps tied to the set flags are built, and the
		/// reserve gain, step size, attenuation, rotary range, minimum gain and rotary-mode maps
		/// stay null, as does max level access.
		/// </summary>
		private readonly bool _limitToGainAdjustment;
		private readonly bool _limitToIsResetVolumeOnPresetChangeEnabledAdjustment;
		private readonly bool _limitToDynamicReserveGainAdjustment;

		public VolumeControlFeatureFactory(
			bool limitToGainAdjustment = false,
			bool limitToIsResetVolumeOnPresetChangeEnabledAdjustment = false,
			bool limitToDynamicReserveGainAdjustment = false)
		{
			_limitToGainAdjustment = limitToGainAdjustment;
			_limitToIsResetVolumeOnPresetChangeEnabledAdjustment = limitToIsResetVolumeOnPresetChangeEnabledAdjustment;
			_limitToDynamicReserveGainAdjustment = limitToDynamicReserveGainAdjustment;
		}

		public override bool IsComponentSupportedFor(FeatureFactoryContext context)
		{
			// Supported only when the feature data holds the "Volume Control" entry. A null
			// context throws through ThrowIfNull.
			return context.ThrowIfNull(nameof(context)).FeatureDataDictionary.ContainsKey(VolumeControlFeatureDataKey);
		}

		public override Type ComponentType => typeof(IVolumeControlFeature);

		public override object CreateComponent(FeatureFactoryContext context)
		{
			IParameterValueProviderFactory parameterValueProviderFactory = context.ParameterValueProviderFactory;
			IPresetConfiguration presetConfiguration = context.PresetConfiguration;
			IAdjustmentFactory adjustmentFactory = context.AdjustmentFactory;
			IPositionMapFactory positionMapFactory = context.PositionMapFactory;

			// Read by indexer without a presence test, so this relies on IsComponentSupportedFor
			// having returned true for the same context.
			FeatureData featureData = context.FeatureDataDictionary[VolumeControlFeatureDataKey];

			bool allowsSevenVolumePositions = false;
			// A missing capability, or any value other than "true" in some letter case (for
			// example "True"), leaves seven positions off.
			if (featureData.Capabilities.ContainsKey(AllowsSevenVolumeControlGainPositionsName))
			{
				allowsSevenVolumePositions = featureData.Capabilities[AllowsSevenVolumeControlGainPositionsName].Equals("true", StringComparison.OrdinalIgnoreCase);
			}

			// These stay null unless built below. Later branches test them against null to decide
			// which feature kind to create.
			IPositionMap<int> gainPositionMap = null;
			IPositionMap<bool> isCurrentVolumeResettableOnPresetChangePositionMap = null;
			IPositionMap<int> reserveGainPositionMap = null;
			IPositionMap<int> stepSizePositionMap = null;
			IPositionMap<int> attenuationLimitPositionMap = null;
			IPositionMap<int> digitalRotaryRangePositionMap = null;
			IPositionMap<int> minimumGainPositionMap = null;
			IPositionMap<int> dynamicReserveGainPositionMap = null;
			IPositionMap<int> maximumGainPositionMap = null;
			IPositionMap<bool> functionsLikeDigitalRotaryPositionMap = null;

			List<IAppliedMaximumLevelAccess> maxLevelAccess = null;

			// Gain is built when its own flag is set or when neither other flag is set. For
			// example, flags (false, true, false) skip it and leave gainPositionMap null. Unlike
			// the other maps, it uses the variant without IfExists.
			if ( _limitToGainAdjustment || ( !_limitToIsResetVolumeOnPresetChangeEnabledAdjustment && !_limitToDynamicReserveGainAdjustment ) )
			{
				gainPositionMap = positionMapFactory.CreateNonStringBasedPositionMap<int>(featureData, GainAdjustmentName, presetConfiguration);
			}
			
			if (_limitToIsResetVolumeOnPresetChangeEnabledAdjustment || ( !_limitToGainAdjustment && !_limitToDynamicReserveGainAdjustment ) )
			{
				isCurrentVolumeResettableOnPresetChangePositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData,
					IsResetVolumeOnPresetChangeEnabledAdjustmentName, presetConfiguration);
			}
			
			// Dynamic reserve gain and maximum gain share one condition, so they are built or
			// skipped together.
			if (_limitToDynamicReserveGainAdjustment || ( !_limitToGainAdjustment && !_limitToIsResetVolumeOnPresetChangeEnabledAdjustment ) )
			{
				dynamicReserveGainPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData,
					DynamicReserveGainAdjustmentName, presetConfiguration);
				maximumGainPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData,
					MaximumGainAdjustmentName, presetConfiguration);
			}

			// Runs only when no limit flag is set. A limited factory therefore leaves the rotary
			// range and attenuation maps null and never reaches the first two return branches.
			if ( !_limitToIsResetVolumeOnPresetChangeEnabledAdjustment && !_limitToGainAdjustment && !_limitToDynamicReserveGainAdjustment )
			{
				reserveGainPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData,
					ReserveGainAdjustmentName, presetConfiguration);

				stepSizePositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData,
					StepSizeAdjustmentName, presetConfiguration);

				attenuationLimitPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData,
					AttenuationLimitAdjustmentName, presetConfiguration);

				digitalRotaryRangePositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData,
					DigitalVolumeControlRangeAdjustmentName, presetConfiguration);

				minimumGainPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData,
					MinimumGainAdjustmentName, presetConfiguration);

				functionsLikeDigitalRotaryPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData,
					FunctionsLikeDigitalRotaryAdjustmentName, presetConfiguration);
					
				// Per-preset max level objects are made only when DynamicReserveGain exists.
				// Without it the list comes back empty rather than null.
				var shouldCreateChannelMaxApproximatingPresets = dynamicReserveGainPositionMap != null;

				maxLevelAccess = CreateMaxLevelAccessPerPreset(parameterValueProviderFactory, context,
					shouldCreateChannelMaxApproximatingPresets);
			}

			var featurePresets = new List<IVolumeControlFeaturePreset>();
			// Each mobile preset gets its own GainPerPreset map, looked up with the preset number.
			// The map may be null when that adjustment is absent.
			foreach (int presetNumber in presetConfiguration.MobilePresets )
			{
				IPositionMap<int> gainPerPresetPositionMap =
					positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData, GainPerPresetAdjustmentName,
						presetConfiguration, presetNumber);

				featurePresets.Add(new VolumeControlFeaturePreset(presetNumber, gainPerPresetPositionMap, adjustmentFactory,
					context.Logger));
			}

			// On Piccolo firmware both volume control table parameters carry a "System" prefix,
			// while other platforms use the bare name.
			bool isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();

			ParameterIdentifier currentVolumeControlTableSetParameterIdentifier = isPiccolo
				? new ParameterIdentifier("System", "VolumeControlTableSet")
				: new ParameterIdentifier("VolumeControlTableSet");

			ParameterIdentifier currentVolumeControlTableParameterIdentifier = isPiccolo
				? new ParameterIdentifier("System", "VolumeControlTable")
				: new ParameterIdentifier("VolumeControlTable");

			// Branch order sets precedence: a rotary range map wins even when an attenuation limit
			// map also exists.
			if (digitalRotaryRangePositionMap != null)
			{
				// Only this kind receives the seven-positions capability, and its calculator
				// delegate also captures the hearing aid configuration.
				return new VariableRangeVolumeControlFeature(
					maxLevelAccess, adjustmentFactory, parameterValueProviderFactory,
					new VolumeControlGainAccess(gainPositionMap, adjustmentFactory, positionMapFactory, gainPositionMap.ParameterIdentifiers, context.Logger, defaultGainPosition:30),
					reserveGainPositionMap,
					stepSizePositionMap,
					digitalRotaryRangePositionMap,
					maximumGainPositionMap,
					minimumGainPositionMap,
					functionsLikeDigitalRotaryPositionMap,
					currentVolumeControlTableParameterIdentifier,
					currentVolumeControlTableSetParameterIdentifier,
					context.Logger, allowsSevenVolumePositions, featurePresets,
					volumeControlFeature => GetVariableRangeGainStepsCalculator(volumeControlFeature, context.HearingAidConfiguration),
					context.HearingAidConfiguration);
			}

			if (attenuationLimitPositionMap != null)
			{
				return new AdjustableAttenuationVolumeControlFeature(
					maxLevelAccess, adjustmentFactory, parameterValueProviderFactory,
					new VolumeControlGainAccess(gainPositionMap, adjustmentFactory, positionMapFactory, gainPositionMap.ParameterIdentifiers, context.Logger, defaultGainPosition:30),
					reserveGainPositionMap,
					stepSizePositionMap,
					attenuationLimitPositionMap,
					maximumGainPositionMap,
					minimumGainPositionMap,
					dynamicReserveGainPositionMap,
					isCurrentVolumeResettableOnPresetChangePositionMap,
					functionsLikeDigitalRotaryPositionMap,
					currentVolumeControlTableParameterIdentifier,
					currentVolumeControlTableSetParameterIdentifier,
					context.Logger, featurePresets,
					volumeControlFeature => GetAdjustableAttenuationGainStepsCalculator(volumeControlFeature),
					context.HearingAidConfiguration);
			}

			// Tests the raw adjustment data rather than stepSizePositionMap. A factory with limit
			// flags, whose step size map stays null, still builds a fixed range feature when
			// StepSize data exists.
			if ( featureData.AdjustmentDataDictionary.ContainsKey( StepSizeAdjustmentName ) )
			{
				return CreateFixedRangeVolumeControlFeature( parameterValueProviderFactory, presetConfiguration, adjustmentFactory,
					positionMapFactory, featureData, gainPositionMap, reserveGainPositionMap, stepSizePositionMap, maximumGainPositionMap,
					dynamicReserveGainPositionMap, isCurrentVolumeResettableOnPresetChangePositionMap,
					functionsLikeDigitalRotaryPositionMap, maxLevelAccess, currentVolumeControlTableParameterIdentifier,
					currentVolumeControlTableSetParameterIdentifier, context.Logger, featurePresets,
					context.HearingAidConfiguration );
			}

			// Fallback when no rotary range, attenuation limit or StepSize adjustment applies. Its
			// gain access takes only the gain map and logger.
			return new TruLinkOnlyVolumeControlFeature(maxLevelAccess, adjustmentFactory,
				parameterValueProviderFactory,
				new TruLinkOnlyVolumeControlGainAccess(gainPositionMap, adjustmentFactory, context.Logger), 
				reserveGainPositionMap,
				functionsLikeDigitalRotaryPositionMap,
				currentVolumeControlTableParameterIdentifier,
				currentVolumeControlTableSetParameterIdentifier,
				context.Logger, featurePresets,
				volumeControlFeature => GetTruLinkOnlyGainStepsCalculator(volumeControlFeature),
				context.HearingAidConfiguration);
		}

		private static IGainStepsCalculator GetVariableRangeGainStepsCalculator(IVolumeControlFeature volumeControlFeature, IHearingAidConfiguration hearingAidConfig)
		{
			// The reserve gain permission is passed as a lambda, so the calculator reads the
			// feature's current value each time it calls it rather than a value fixed at creation.
			if ( volumeControlFeature.AllowsSevenVolumeControlGainPositions )
			{
				return new NonCapSwitchWithSevenPositionsStepsCalculator( volumeControlFeature.Gain, volumeControlFeature.DigitalVolumeControlRange,
					volumeControlFeature.StepSize,
					volumeControlFeature.FunctionsLikeDigitalRotary,
					() => volumeControlFeature.AllowsReserveGainAdjustment );
			}

			return new NonCapSwitchStepsCalculator( volumeControlFeature.Gain, volumeControlFeature.StepSize,
				() => volumeControlFeature.AllowsReserveGainAdjustment );
		}

		private static IGainStepsCalculator GetTruLinkOnlyGainStepsCalculator(IVolumeControlFeature volumeControlFeature)
		{
			return new TruLinkOnlyStepsCalculator( volumeControlFeature.Gain );
		}

		private static IGainStepsCalculator GetAdjustableAttenuationGainStepsCalculator( IVolumeControlFeature volumeControlFeature )
		{
			return new AdjustableAttenuationStepsCalculator( volumeControlFeature.Gain, volumeControlFeature.StepSize, 
				volumeControlFeature.AttenuationLimit, volumeControlFeature.DynamicReserveGain );
		}

		/// <summary>
		/// Builds one maximum level accessor per product preset, whereas the feature presets above
		/// are built per mobile preset.
		/// </summary>
		private static List<IAppliedMaximumLevelAccess> CreateMaxLevelAccessPerPreset(
			IParameterValueProviderFactory parameterValueProviderFactory,
			FeatureFactoryContext context,
			bool shouldCreateChannelMaxCalculatingPresets)
		{
			IReadOnlyCollection<int> presetsInProduct = context.PresetConfiguration.ProductPresets;

			// Sized to the product preset count, and returned empty when per-preset calculation is
			// not requested.
			var maxLevelAccesses = new List<IAppliedMaximumLevelAccess>( presetsInProduct.Count );

			if (! shouldCreateChannelMaxCalculatingPresets )
			{
				return maxLevelAccesses;
			}

			IReadOnlyList<IProductChannel> mecoProductChannels = context.ChannelConfiguration.MecoProductChannels;
			bool isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
			foreach ( int presetNumber in presetsInProduct )
			{
				// Each accessor is given all Meco product channels and the preset's
				// MaximumAppliedVolume identifier, which depends on the platform and the preset
				// number.
				var callback = new MaximumLevelCalculatingVolumeControlFeaturePreset( presetNumber, parameterValueProviderFactory,
					mecoProductChannels, 
					new MecoFeaturePresetParameterIdentifierProvider(
						isPiccolo, presetNumber).MaximumAppliedVolume, 
					context.Logger );
				maxLevelAccesses.Add( callback );
			}

			return maxLevelAccesses;
		}



		/// <summary>
		/// Unlike the other kinds, the fixed range feature's gain access is based on the volume
		/// control table minimum index and an optional reference test gain.
		/// </summary>
		private static FixedRangeVolumeControlFeature CreateFixedRangeVolumeControlFeature(
			IParameterValueProviderFactory parameterValueProviderFactory, IPresetConfiguration presetConfiguration,
			IAdjustmentFactory adjustmentFactory, IPositionMapFactory positionMapFactory, FeatureData featureData, IPositionMap<int> gainPositionMap,
			IPositionMap<int> reserveGainPositionMap, IPositionMap<int> stepSizePositionMap, 
			IPositionMap<int> maximumGainPositionMap,
			IPositionMap<int> dynamicReserveGainPositionMap,
			IPositionMap<bool> isResetVolumeOnPresetChangeEnabledPositionMap,
			IPositionMap<bool> functionsLikeDigitalRotaryPositionMap,
			List<IAppliedMaximumLevelAccess> maxLevelAccessPerPreset,
			ParameterIdentifier volumeControlTableParameterIdentifier,
			ParameterIdentifier volumeControlTableSetParameterIdentifier,
			Logger logger, List<IVolumeControlFeaturePreset> featurePresets,
			IHearingAidConfiguration hearingAidConfiguration)
		{
			// The only map here built without IfExists, so this adjustment is expected whenever
			// the fixed range kind is chosen.
			IPositionMap<int> volumeControlTableMinIndexPositionMap = positionMapFactory
				.CreateNonStringBasedPositionMap<int>(featureData, VolumeControlTableMinIndexAdjustmentName, presetConfiguration);

			IPositionMap<int> referenceTestGainPositionMap = positionMapFactory
				.CreateNonStringBasedPositionMapIfExists<int>(featureData, ReferenceTestGainAdjustmentName, presetConfiguration);

			// Reference test gain identifiers take precedence. Without that map the gain map's
			// identifiers are used, or null when a limit flag left the gain map unbuilt.
			IReadOnlyList<ParameterIdentifier> gainparameterIdentifiers = referenceTestGainPositionMap == null
				? gainPositionMap?.ParameterIdentifiers
				: referenceTestGainPositionMap.ParameterIdentifiers;

			var gainAccess = new FixedRangeVolumeControlGainAccess( volumeControlTableMinIndexPositionMap,
				gainPositionMap, referenceTestGainPositionMap, gainparameterIdentifiers,
				adjustmentFactory, positionMapFactory, logger );

			return new FixedRangeVolumeControlFeature( 
				maxLevelAccessPerPreset, 
				adjustmentFactory, 
				parameterValueProviderFactory,
				gainAccess, 
				reserveGainPositionMap, 
				stepSizePositionMap,
				maximumGainPositionMap,
				dynamicReserveGainPositionMap,
				isResetVolumeOnPresetChangeEnabledPositionMap,
				functionsLikeDigitalRotaryPositionMap, 
				volumeControlTableParameterIdentifier, 
				volumeControlTableSetParameterIdentifier,
				logger, featurePresets,
				volumeControlFeature => GetFixedRangeGainStepsCalculator(volumeControlFeature),
				hearingAidConfiguration);
		}

		/// <summary>
		/// The fixed range calculator draws on the feature's gain, step size and dynamic reserve
		/// gain adjustments.
		/// </summary>
		private static IGainStepsCalculator GetFixedRangeGainStepsCalculator( IVolumeControlFeature volumeControlFeature )
		{
			return new Implementation.StepCalculators.FixedRangeStepsCalculator( volumeControlFeature.Gain,
				volumeControlFeature.StepSize, 
				volumeControlFeature.DynamicReserveGain );
		}
	}
}
