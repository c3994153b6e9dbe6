/*
 * Supplies the tinnitus environments sub-service under the shared IEnvironmentsSubService
 * component type, offered only when both the environments feature and the tinnitus feature are
 * supported.
 */
namespace PRINOZO.VirtualFitting.Services.Environments.Factory.SubServices
{
    using Environments;
    using Features.Environments;
    using Features.Tinnitus;
    using Framework;
    using Implementation.SubServices;
    using System;

    /// <summary>
    /// Factory for the <see cref="TinnitusEnvironmentsSubService"/>.
    /// </summary>
    public class TinnitusEnvironmentsSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // requires the environments feature & the tinnitus feature
            return context.IsFeatureSupported<IEnvironmentsFeature>() &&
                context.IsFeatureSupported<ITinnitusFeature>();
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(IEnvironmentsSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Created without arguments. The sub-service's tinnitus feature and target-match
            // service are fields marked NeedsDependency rather than constructor inputs, and it
            // declares that it runs after the preset-enabled sub-service.
            return new TinnitusEnvironmentsSubService();
        }
    }
}
