/*
 * Supplies the directionality environments sub-service under the shared IEnvironmentsSubService
 * component type. It is offered only when the context supports both the environments feature and
 * the directionality feature, and the && skips the second check once the first fails.
 */
namespace PRINOZO.VirtualFitting.Services.Environments.Factory.SubServices
{
    using Environments;
    using Features.Directionality;
    using Features.Environments;
    using Framework;
    using Implementation.SubServices;
    using System;

    /// <summary>
    /// Factory for the <see cref="DirectionalityEnvironmentsSubService"/>.
    /// </summary>
    public class DirectionalityEnvironmentsSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // requires the environments feature & the directionality feature
            return context.IsFeatureSupported<IEnvironmentsFeature>() &&
                context.IsFeatureSupported<IDirectionalityFeature>();
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(IEnvironmentsSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Built with no constructor arguments, so this factory passes nothing from the context
            // to the sub-service.
            return new DirectionalityEnvironmentsSubService();
        }
    }
}
