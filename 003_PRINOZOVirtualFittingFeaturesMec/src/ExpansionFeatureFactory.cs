/*
 * Builds the expansion feature only when the options ask for it and MECO data exists. Each product
 * preset gets an ExpansionFeaturePreset, fed with position maps from MecoFeatureFactory's helpers
 * and with flags worked out once for all presets.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Meco.Implementation;

namespace PRINOZO.VirtualFitting.Features.Meco.Factory
{
    /// <summary>
    /// Creates the standalone expansion feature, with one preset per product preset, from the expansion
    /// adjustments of the MECO feature data. It is made only where the factory options ask for it.
    /// </summary>
    public class ExpansionFeatureFactory : FeatureFactory
    {
        /// <summary>
        /// Only checked for presence in IsComponentSupportedFor; the three names below go to the
        /// MecoFeatureFactory position-map helpers.
        /// </summary>
        private const string MecoFeatureDataKey = "MECO";
        private const string Expansion = "Expansion";
        private const string PrivateExpansion = "PrivateExpansion";
        private const string PrivateExpansionWithUniqueTelecoilParameterValues = "PrivateExpansionWithUniqueTelecoilParameterValues";

        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // A missing Expansion options object counts as not asked for, because null compared
            // with true is false.
            return context.FactoryOptions.Expansion?.CreateFeature == true && context.FeatureDataDictionary.ContainsKey(MecoFeatureDataKey);
        }

        public override Type ComponentType => typeof(IExpansionFeature);

        public override object CreateComponent(FeatureFactoryContext context)
        {
            // Computed once outside the loop, and the same value reaches both the identifier
            // provider and the preset.
            var isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
            // The same flag MecoFeatureFactory hands to its presets for the telecoil loop expansion.
            var setMaxExpansionForTelecoilLoop = !context.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.DisableProgramKeyCycling);
            // The capacity matches the number of product presets, because the list gets exactly
            // one preset per index.
            var featurePresets = new List<IExpansionFeaturePreset>(context.PresetConfiguration.ProductPresets.Count);
            foreach (var presetIndex in context.PresetConfiguration.ProductPresets)
            {
                // Two maps come from the expanded-values helper, which takes the preset index
                // before the name, and the private expansion map comes from the int helper, which
                // takes the name first; keep that argument order when editing.
                featurePresets.Add(new ExpansionFeaturePreset(presetIndex,
                                                              context.AdjustmentFactory,
                                                              MecoFeatureFactory.CreatePositionMapThatNeedsParameterValuesExpanded(context, presetIndex, Expansion),
                                                              MecoFeatureFactory.CreateIntPositionMap(context, PrivateExpansion, presetIndex),
                                                              MecoFeatureFactory.CreatePositionMapThatNeedsParameterValuesExpanded(context, presetIndex, PrivateExpansionWithUniqueTelecoilParameterValues),
                                                              new MecoFeaturePresetParameterIdentifierProvider(isPiccolo, presetIndex),
                                                              setMaxExpansionForTelecoilLoop,
                                                              isPiccolo,
                                                              context.Logger));
            }

            // The feature receives the finished preset list and the same logger the presets use.
            return new ExpansionFeature(featurePresets, context.Logger);
        }
    }
}
