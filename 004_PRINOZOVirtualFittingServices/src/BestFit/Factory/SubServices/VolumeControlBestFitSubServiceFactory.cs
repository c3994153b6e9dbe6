/*
 * Creates a volume-control best-fit sub-service under the IBestFitSubService component type. It
 * passes in the context's hearing aid configuration and the first volume-control and user-controls
 * features. IsComponentSupportedFor requires best fit support and both features.
 */
using System;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    public class VolumeControlBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        public override Type ComponentType
        {
            get { return typeof(IBestFitSubService); }
        }

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // First throws if either feature is missing, so this relies on IsComponentSupportedFor
            // having passed.
            return new VolumeControlBestFitSubService(
                (IVolumeControlFeature)context.Features.First(feature => feature is IVolumeControlFeature),
                context.HearingAidConfiguration,
                (IUserControlsFeature)context.Features.First(feature => feature is IUserControlsFeature));
        }

        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // Both checks match the First lookups in CreateComponent.
            return BestFitServiceFactory.IsBestFitSupported(context) &&
                   context.Features.Any(feature => feature is IVolumeControlFeature) &&
                   context.Features.Any(feature => feature is IUserControlsFeature);
        }
    }
}
