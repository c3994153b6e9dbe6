/*
 * Supplies the Meco environments sub-service under IEnvironmentsSubService when both the
 * environments feature and the Meco feature are supported. Unlike the other sub-service factories
 * shown, it reads the context while creating, because the firmware platform decides the first
 * constructor argument.
 */
namespace PRINOZO.VirtualFitting.Services.Environments.Factory.SubServices
{
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices;
    using Features.Environments;
    using Features.Meco;
    using Framework;
    using System;

    /// <summary>
    /// Factory for the <see cref="MecoEnvironmentsSubService"/>.
    /// </summary>
    public class MecoEnvironmentsSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // requires the environments feature & the meco feature
            return context.IsFeatureSupported<IEnvironmentsFeature>() &&
                context.IsFeatureSupported<IMecoFeature>();
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(IEnvironmentsSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Passes whether the firmware platform is Piccolo, with null as the second argument.
            // This needs context.FirmwareConfigurationVersion and its platform to be non-null.
            return new MecoEnvironmentsSubService(
                context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo(),
                null);
        }
    }
}
