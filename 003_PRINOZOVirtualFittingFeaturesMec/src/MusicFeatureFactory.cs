/*
 * Builds the music feature whenever MECO feature data exists. One MusicRuleFactory is shared by
 * all presets, and each product preset gets a MusicFeaturePreset with its own dedicated-music
 * enable map. The option to skip music rules is read once and passed to every preset.
 */
using System;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Meco.Implementation;

namespace PRINOZO.VirtualFitting.Features.Meco.Factory
{
    /// <summary>
    /// Creates the music feature, with one preset per product preset, from the dedicated music
    /// adjustment of the MECO feature data. The factory options can switch the music rules off.
    /// </summary>
    public class MusicFeatureFactory : FeatureFactory
    {
        private const string MecoFeatureDataKey = "MECO";
        private const string IsDedicatedMusicKey = "IsDedicatedMusic";

        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // Unlike the expansion factory, this one needs no option flag; the MECO key alone
            // decides.
            return context.FeatureDataDictionary.ContainsKey(MecoFeatureDataKey);
        }

        public override Type ComponentType => typeof(IMusicFeature);

        public override object CreateComponent(FeatureFactoryContext context)
        {
            // A missing Music options object leaves the rules on, because null compared with true
            // is false.
            var musicRulesUnsupported = context.FactoryOptions.Music?.ForceSkipMusicRules == true;
            // Built once, so every preset shares one rule factory and its default maximum
            // compression ratio.
            var musicRuleFactory = new MusicRuleFactory(context.FactoryOptions.Meco.GetDefaultMaximumCompressionRatio());
            var featurePresets = new List<IMusicFeaturePreset>(context.PresetConfiguration.ProductPresets.Count);
            foreach (var presetIndex in context.PresetConfiguration.ProductPresets)
            {
                // Indexing the dictionary with the MECO key relies on IsComponentSupportedFor
                // having found that key.
                var dedicatedMusicEnablePositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(
                    context.FeatureDataDictionary[MecoFeatureDataKey], IsDedicatedMusicKey, context.PresetConfiguration, presetIndex);
                featurePresets.Add(new MusicFeaturePreset(presetIndex,
                                                          context.ChannelConfiguration,
                                                          context.ParameterValueProviderFactory,
                                                          context.AdjustmentFactory,
                                                          dedicatedMusicEnablePositionMap,
                                                          musicRuleFactory,
                                                          context.Logger,
                                                          musicRulesUnsupported));
            }

            // The feature gets the finished presets along with the same value-provider and
            // adjustment factories the presets were given.
            return new MusicFeature(featurePresets, context.ParameterValueProviderFactory, context.AdjustmentFactory, context.HearingAidConfiguration,
                                    context.FirmwareConfigurationVersion, context.LogicalParameterInterfaceVersion, true);
        }
    }
}
