/*
 * Builds the gain acclimation feature from the feature data stored under the "Gain Acclimation"
 * key. The automatic sub-feature is built first, because the manual sub-feature takes it as a
 * constructor argument. When the data has no AutomaticIsEnabled adjustment, the automatic part is
 * null and the manual part receives null. The automatic part also needs the
 * DurationWriteFrequencyInMinutes capability and a parameter provider chosen by firmware platform.
 * IsComponentSupportedFor checks only that the feature data key exists, and CreateComponent then
 * reads that key directly.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.GainAcclimation.Implementation;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation.Factory
{
    /// <summary>
    /// Provides mechanism to create IGainAcclimationFeature.
    /// </summary>
    public class GainAcclimationFeatureFactory : FeatureFactory
    {
        /// <summary>
        /// Key in the dictionary of featureDataDictionairy, that matches with the IGainAcclimationFeature.
        /// </summary>
        public const string GainAcclimationFeatureDataKey = "Gain Acclimation";

        /// <summary>
        /// Key of the adjustment data for enabling the automatic acclimation.
        /// </summary>
        public const string AutomaticEnabledAdjustmentDataKey = "AutomaticIsEnabled";

        /// <summary>
        /// These are adjustment data keys, except the last one, which is looked up in Capabilities
        /// and holds an integer number of minutes as text.
        /// </summary>
        private const string ExperienceLevelAdjustmentDataKey = "ExperienceLevel";
        private const string InitialFitExperienceLevelAdjustmentDataKey = "InitialFitExperienceLevel";
        private const string AutomaticPausedAdjustmentDataKey = "AutomaticIsPaused";
        private const string AutomaticStartingLevelAdjustmentDataKey = "AutomaticStartingLevel";
        private const string AutomaticDurationAdjustmentDataKey = "AutomaticDuration";
        private const string DurationWriteFrequencyCapabilityDataKey = "DurationWriteFrequencyInMinutes";

        /// <inheritdoc cref="FeatureFactory"/>
        public override Type ComponentType => typeof(IGainAcclimationFeature);

        /// <inheritdoc cref="FeatureFactory"/>
        public override object CreateComponent(FeatureFactoryContext context)
        {
            context.ThrowIfNull(nameof(context));

            IAdjustmentFactory adjustmentFactory = context.AdjustmentFactory;
            IParameterValueProviderFactory parameterValueProviderFactory = context.ParameterValueProviderFactory;
            // Indexed directly; IsComponentSupportedFor checks this same key.
            FeatureData gainAcclimationData = context.FeatureDataDictionary[GainAcclimationFeatureDataKey];

            // Automatic
            AutomaticGainAcclimationSubFeature automaticGainAcclimationSubFeature =
                CreateAutomaticGainAcclimation(context, adjustmentFactory, parameterValueProviderFactory, gainAcclimationData);

            // Experience
            ManualGainAcclimationSubFeature gainAcclimationSubFeature =
                CreateManualGainAcclimation(context, adjustmentFactory, gainAcclimationData, automaticGainAcclimationSubFeature);

            // The manual object fills both of the first two arguments, and the automatic object,
            // which may be null, fills both of the next two.
            return new GainAcclimationFeature(gainAcclimationSubFeature, gainAcclimationSubFeature, automaticGainAcclimationSubFeature, automaticGainAcclimationSubFeature, context.Logger);
        }

        private static ManualGainAcclimationSubFeature CreateManualGainAcclimation(FeatureFactoryContext context, IAdjustmentFactory adjustmentFactory, FeatureData gainAcclimationData, IAutomaticGainAcclimationSubFeature automaticGainAcclimationSubFeature)
        {
            // The experience map is always built. The initial-fit map is built only when its key
            // is present and otherwise stays null.
            IPositionMap<GainExperience> experiencePositionMap = context.PositionMapFactory.CreateStringBasedPositionMap<GainExperience>(gainAcclimationData, ExperienceLevelAdjustmentDataKey, context.PresetConfiguration);
            IPositionMap<GainExperience> initialFitExperiencePositionMap = null;

            if (gainAcclimationData.AdjustmentDataDictionary.ContainsKey(InitialFitExperienceLevelAdjustmentDataKey))
            {
                initialFitExperiencePositionMap = context.PositionMapFactory.CreateStringBasedPositionMap<GainExperience>(gainAcclimationData, InitialFitExperienceLevelAdjustmentDataKey, context.PresetConfiguration);
            }

            ManualGainAcclimationSubFeature gainAcclimationSubFeature =
                new ManualGainAcclimationSubFeature(experiencePositionMap, initialFitExperiencePositionMap, adjustmentFactory, automaticGainAcclimationSubFeature, context.Logger);
            return gainAcclimationSubFeature;
        }

        private static AutomaticGainAcclimationSubFeature CreateAutomaticGainAcclimation(FeatureFactoryContext context, IAdjustmentFactory adjustmentFactory, IParameterValueProviderFactory parameterValueProviderFactory, FeatureData gainAcclimationData)
        {
            // Only AutomaticIsEnabled decides whether the automatic part exists. The paused,
            // starting-level and duration keys are read below without their own presence check.
            if (!gainAcclimationData.AdjustmentDataDictionary.ContainsKey(AutomaticEnabledAdjustmentDataKey))
            {
                return null;
            }

            // Enabled, paused and starting level use non-string maps of bool and int, while
            // duration uses a string-based map, as the experience level does.
            IPositionMap<bool> automaticEnabledPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMap<bool>(gainAcclimationData, AutomaticEnabledAdjustmentDataKey, context.PresetConfiguration);
            IPositionMap<bool> automaticPausedPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMap<bool>(gainAcclimationData, AutomaticPausedAdjustmentDataKey, context.PresetConfiguration);
            IPositionMap<int> automaticStartingLevelPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMap<int>(gainAcclimationData, AutomaticStartingLevelAdjustmentDataKey, context.PresetConfiguration);
            IPositionMap<AcclimationDuration> automaticDurationPositionMap = context.PositionMapFactory.CreateStringBasedPositionMap<AcclimationDuration>(gainAcclimationData, AutomaticDurationAdjustmentDataKey, context.PresetConfiguration);
            
            // This check runs after the maps are built, so a missing capability throws
            // ArgumentException even when the AutomaticIsEnabled key is present.
            if (!gainAcclimationData.Capabilities.ContainsKey(DurationWriteFrequencyCapabilityDataKey))
            {
                throw new ArgumentException($"Need feature capability {DurationWriteFrequencyCapabilityDataKey} to create {typeof(AutomaticGainAcclimationSubFeature).Name}.");
            }

            // Parsed with the invariant culture. Text that is not an integer throws
            // FormatException, and a value outside the int range throws OverflowException.
            int durationWriteFrequencyInMinutes = int.Parse(gainAcclimationData.Capabilities[DurationWriteFrequencyCapabilityDataKey], System.Globalization.CultureInfo.InvariantCulture);

            // Piccolo platforms get the Piccolo provider and all other platforms the SSi provider;
            // both receive the same factory and write interval.
            IGainAcclimationFeatureParameterProvider acclimationFeatureParameterProvider = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo()
                ? (IGainAcclimationFeatureParameterProvider)new PiccoloGainAcclimationFeatureParameterProvider(parameterValueProviderFactory, durationWriteFrequencyInMinutes)
                : new SsiGainAcclimationFeatureParameterProvider(parameterValueProviderFactory, durationWriteFrequencyInMinutes);

            AutoAcclimationParameterAccess autoAcclimationParameterAccess = new AutoAcclimationParameterAccess(parameterValueProviderFactory, acclimationFeatureParameterProvider);

            // The write interval is passed here as well as to the provider, and the channel count
            // comes from MecoFirmwareChannelCount.
            AutomaticGainAcclimationSubFeature automaticGainAcclimationSubFeature =
                new AutomaticGainAcclimationSubFeature(adjustmentFactory, automaticEnabledPositionMap, automaticPausedPositionMap, automaticStartingLevelPositionMap, automaticDurationPositionMap, autoAcclimationParameterAccess, durationWriteFrequencyInMinutes, context.ChannelConfiguration.MecoFirmwareChannelCount, context.Logger);
            return automaticGainAcclimationSubFeature;
        }

        /// <inheritdoc cref="FeatureFactory"/>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // Support depends only on the presence of the feature data key, not on any automatic
            // acclimation data.
            return context.FeatureDataDictionary.ContainsKey(GainAcclimationFeatureDataKey);
        }
    }
}
