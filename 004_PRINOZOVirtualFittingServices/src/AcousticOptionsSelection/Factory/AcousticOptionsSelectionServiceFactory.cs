using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection.Implementation;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.AcousticOptionsSelection.Factory
{
    /// <summary>
    /// Factory for creation of an acoustic options selection instance.
    /// </summary>
    public class AcousticOptionsSelectionServiceFactory : VirtualFittingServiceFactory
    {
        /// <summary>
        /// Gets a value indicating whether or not the specified virtual fitting context supports this factory.
        /// </summary>
        /// <param name="context">A virtual fitting factory context.</param>
        /// <returns>Bool indicating whether or not the specified virtual fitting context supports this factory.</returns>
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // A null context throws here instead of failing later on member access.
            context.ThrowIfNull("context");
            return context.IsFeatureSupported<IAcousticOptionsFeature>();
        }

        /// <summary>
        /// Gets the factory's component type.
        /// </summary>
        public override Type ComponentType => typeof(IAcousticOptionsSelectionService);

        /// <summary>
        /// Creates a component for the specified virtual fitting context.
        /// </summary>
        /// <param name="context">The virtual fitting factory context.</param>
        /// <returns>The component.</returns>
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            context.ThrowIfNull("context");

            // First throws if the context holds no IAcousticOptionsFeature;
            // IsComponentSupportedFor is expected to have ruled that out before this is called.
            var acousticOptionsFeature = context.Features.OfType<IAcousticOptionsFeature>().First();

            // The factory argument is omitted, so the service always uses the default, null,
            // outside tests.
            return new AcousticOptionsSelectionService(context.HearingAidConfiguration,
                                                       acousticOptionsFeature,
                                                       context.FirmwareConfigurationVersion,
                                                       context.LogicalParameterInterfaceVersion);
        }

        public AcousticOptionsSelectionServiceFactory() { }
    }
}
