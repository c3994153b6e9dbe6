/*
 * Builds the touch tone on demand feature when the feature data holds a TouchToneOnDemand entry.
 * From that entry it creates two boolean position maps, one for the on-demand switch and one for
 * any touch tone. It passes them to the feature constructor together with two key-index parameter
 * providers, the adjustment factory and the logger.
 */
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.TouchToneOnDemand.Implementation;
using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.TouchToneOnDemand.Factory
{
    public class TouchToneOnDemandFeatureFactory : FeatureFactory
    {
        private const string TouchToneOnDemandEnabledAdjustmentName = "IsTouchToneOnDemandEnabled";
        private const string TouchToneEnabledAdjustmentName = "IsAnyTouchToneEnabled";
        private const string TouchToneOnDemandConfigurationFeatureDataKey = "TouchToneOnDemand";

        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // Support depends only on whether the configuration key is present. CreateComponent
            // reads the same key by index, so it relies on this check having passed.
            return context.FeatureDataDictionary.ContainsKey(TouchToneOnDemandConfigurationFeatureDataKey);
        }

        public override Type ComponentType => typeof(ITouchToneOnDemandFeature);

        public override object CreateComponent(FeatureFactoryContext context)
        {
            var presetConfiguration = context.PresetConfiguration;
            var positionMapFactory = context.PositionMapFactory;

            var touchToneOnDemandFeatureData = context.FeatureDataDictionary[TouchToneOnDemandConfigurationFeatureDataKey];
            // A device that is part of a CROS system gets no on-demand map at all. Otherwise the
            // map can still be null when the adjustment is absent from the feature data.
            var positionMap1 = context.HearingAidConfiguration.CrosDeviceType.IsPartOfCrosSystem() ? null : positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(touchToneOnDemandFeatureData, TouchToneOnDemandEnabledAdjustmentName, presetConfiguration);
            var positionMap2 = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(touchToneOnDemandFeatureData, TouchToneEnabledAdjustmentName, presetConfiguration);
            IParameterValueProvider<int> first = null;
            IParameterValueProvider<int> second = null;
            // The lock-code key-index providers are created only together with the on-demand map.
            // Without that map, both stay null.
            if (positionMap1 != null)
            {
                first = context.ParameterValueProviderFactory.CreateParameterValueProvider<int>(new ParameterIdentifier("DtmfRemoteProgInitFirstKeyIndex"));
                second = context.ParameterValueProviderFactory.CreateParameterValueProvider<int>(new ParameterIdentifier("DtmfRemoteProgInitSecondKeyIndex"));
            }

            return new TouchToneOnDemandFeature(positionMap1, positionMap2, first, second, context.AdjustmentFactory, context.Logger);
        }
    }
}
