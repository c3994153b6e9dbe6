/*
 * Supplies the advanced environment classification sub-service under the shared
 * IEnvironmentsSubService component type. It is offered only when both the environments feature
 * and the classification feature are supported, and the && stops at the first unsupported one.
 */
namespace PRINOZO.VirtualFitting.Services.Environments.Factory.SubServices
{
    using Features.AEC;
    using Environments;
    using Features.Environments;
    using Framework;
    using Implementation.SubServices;
    using System;

    /// <summary>
    /// Factory for the <see cref="AecEnvironmentsSubService"/>.
    /// </summary>
    public class AecEnvironmentsSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // requires the environments feature & the aec feature
            return context.IsFeatureSupported<IEnvironmentsFeature>() &&
                context.IsFeatureSupported<IAdvancedEnvironmentClassificationFeature>();
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(IEnvironmentsSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // The sub-service is built without arguments, so this factory hands it nothing from
            // the context.
            return new AecEnvironmentsSubService();
        }
    }
}
