/*
 * Supplies the CROS environments sub-service, registered like its siblings under
 * IEnvironmentsSubService. It is offered only when the context supports both the environments
 * feature and the CROS feature, and the && skips the second check once the first fails.
 */
namespace PRINOZO.VirtualFitting.Services.Environments.Factory.SubServices
{
    using Features.CROS;
    using Environments;
    using Features.Environments;
    using Framework;
    using Implementation.SubServices;
    using System;

    /// <summary>
    /// Factory for the <see cref="CrosEnvironmentsSubService"/>.
    /// </summary>
    public class CrosEnvironmentsSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // requires the environments feature & the cros feature
            return context.IsFeatureSupported<IEnvironmentsFeature>() &&
                context.IsFeatureSupported<ICrosFeature>();
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(IEnvironmentsSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // No constructor arguments are passed, so nothing from the context reaches the
            // sub-service through this factory.
            return new CrosEnvironmentsSubService();
        }
    }
}
