/*
 * Supplies the preset-enabled environments sub-service under IEnvironmentsSubService. The tinnitus
 * environments sub-service names this type in NeedsToRunAfter, so both share the component type
 * and are ordered by that declaration.
 */
namespace PRINOZO.VirtualFitting.Services.Environments.Factory.SubServices
{
    using Environments;
    using Features.Environments;
    using Features.PresetEnabled;
    using Features.PresetEnabled.Implementation;
    using Framework;
    using PRINOZO.VirtualFitting.ComponentFramework;
    using System;

    /// <summary>
    /// Factory for the <see cref="PresetEnabledEnvironmentSubService"/>.
    /// </summary>
    public class PresetEnabledEnvironmentsSubServiceFactory :VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // The preset-enabled feature is checked first, so && skips the environments check when
            // it is unsupported. Both must hold.
            return context.IsFeatureSupported<IPresetEnabledFeature>() && context.IsFeatureSupported<IEnvironmentsFeature>();
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(IEnvironmentsSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            return new PresetEnabledEnvironmentSubService();
        }
    }
}
