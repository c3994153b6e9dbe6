/*
 * Offers the preset linking service only when the preset-linking, environments and Meco features
 * are all supported, which are required dependencies of that service. Every context feature that
 * exposes feature presets is handed to it as a candidate for linking.
 */
using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.PresetLinking.Factory
{
    public class PresetLinkingServiceFactory : VirtualFittingServiceFactory
    {
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // A null context throws instead of returning false.
            context.ThrowIfNull(nameof(context));
            return 
                context.IsFeatureSupported<IPresetLinkingFeature>() &&
                context.IsFeatureSupported<IEnvironmentsFeature>() && 
                context.IsFeatureSupported<IMecoFeature>();
        }

        public override Type ComponentType { get; } = typeof(IPresetLinkingService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            context.ThrowIfNull(nameof(context));
            // OfType is deferred, so the features are filtered when the service enumerates them in
            // OnDependenciesResolved.
            var availableFeatures = context.Features.OfType<IHasFeaturePresets<IFeaturePreset>>();

            return new PresetLinkingService(availableFeatures);
        }
    }
}
