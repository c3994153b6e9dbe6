/*
 * Supplies the frequency translation environments sub-service under the shared
 * IEnvironmentsSubService component type. It is offered only when the context supports both the
 * environments feature and the frequency translation feature, and the && skips the second check
 * once the first fails.
 */
namespace PRINOZO.VirtualFitting.Services.Environments.Factory.SubServices
{
    using Environments;
    using Features.FrequencyTranslation;
    using Features.Environments;
    using Framework;
    using Implementation.SubServices;
    using System;

    /// <summary>
    /// Factory for the <see cref="FrequencyTranslationEnvironmentsSubService"/>.
    /// </summary>
    public class FrequencyTranslationEnvironmentsSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // requires the environments feature & the frequency translation feature
            return context.IsFeatureSupported<IEnvironmentsFeature>() &&
                context.IsFeatureSupported<IFrequencyTranslationFeature>();
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(IEnvironmentsSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // No constructor arguments are given, so nothing from the context reaches the
            // sub-service through this factory.
            return new FrequencyTranslationEnvironmentsSubService();
        }
    }
}
