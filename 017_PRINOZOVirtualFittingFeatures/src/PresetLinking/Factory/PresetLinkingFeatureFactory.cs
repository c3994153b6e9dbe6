/*
 * Creates the preset linking feature. It builds one PresetLinkingFeaturePreset per product preset
 * index, flagged as auto-streaming or custom by that index's membership in the configuration's
 * AutoStreamingPresets and MobilePresets lists. The presets are then wrapped in a
 * PresetLinkingFeature that shares the adjustment factory and logger.
 */
namespace PRINOZO.VirtualFitting.Features.PresetLinking.Factory
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::PRINOZO.Common.ComponentFramework;
    using global::PRINOZO.Common.ComponentFramework.Utils;
    using global::PRINOZO.Common.EAModel;
    using global::PRINOZO.Common.EAModel.Inputs;
    using global::PRINOZO.Common.Logging;
    using global::PRINOZO.VirtualFitting.ComponentFramework;
    using global::PRINOZO.VirtualFitting.ComponentFramework.Data;
    using global::PRINOZO.VirtualFitting.Features.Framework;
    using global::PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using global::PRINOZO.VirtualFitting.Features.Meco;
    using global::PRINOZO.VirtualFitting.Features.PresetLinking.Implementation;
    using global::PRINOZO.VirtualFitting.Binaural.Framework;
    
    public class PresetLinkingFeatureFactory : FeatureFactory
    {
    
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // The factory is offered only when the context, its preset configuration and
            // FittingPresets are all non-null; CreateComponent relies on this when it dereferences
            // context and PresetConfiguration.
            return context?.PresetConfiguration?.FittingPresets != null;
        }
    
        public override Type ComponentType => typeof(IPresetLinkingFeature);
    
        public override object CreateComponent(FeatureFactoryContext context)
        {
            // Select is deferred, so the presets are built when PresetLinkingFeature enumerates
            // the sequence, and again on any later enumeration. Example: ProductPresets {0, 1, 2}
            // with AutoStreamingPresets {2} gives preset 2 isAutoStreamingPreset true and the
            // others false.
            var presetLinkingFeaturePresets = context.PresetConfiguration.ProductPresets
                .Select(presetIndex => new PresetLinkingFeaturePreset(presetIndex, context.AdjustmentFactory, context.Logger, GetIsAutoStreamingMemory(context, presetIndex), GetIsCustomMemory(context, presetIndex)));
    
            return new PresetLinkingFeature(presetLinkingFeaturePresets, context.AdjustmentFactory, context.Logger);
        }

        private static bool GetIsAutoStreamingMemory(FeatureFactoryContext context, int preset)
        {
            return context.PresetConfiguration.AutoStreamingPresets.Contains(preset);
        }
        
        /// <summary>
        /// A preset listed in MobilePresets is passed as the custom flag, which
        /// PresetLinkingDependsOnEnvironmentRule treats as never linkable.
        /// </summary>
        private static bool GetIsCustomMemory(FeatureFactoryContext context, int preset)
        {
            return context.PresetConfiguration.MobilePresets.Contains(preset);
        }
    }
}
