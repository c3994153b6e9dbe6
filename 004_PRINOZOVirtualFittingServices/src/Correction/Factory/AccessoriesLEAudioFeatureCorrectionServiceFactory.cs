/*
 * Registers the LE Audio accessory correction as a post-deserialization correction service,
 * offered only when the context holds an LE Audio accessory feature.
 */
using System;
using System.Linq;
using PRINOZO.VirtualFitting.Services.Correction.Implementation;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;

namespace PRINOZO.VirtualFitting.Services.Correction.Factory
{
	public class AccessoriesLEAudioFeatureCorrectionServiceFactory : VirtualFittingServiceFactory
	{
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
			// A null context or feature list gives false; exactly one matching feature gives true,
			// and more than one makes SingleOrDefault throw.
			return context?.Features?.OfType<IAccessoriesLEAudioFeature>().SingleOrDefault() != null;
        }

        public override Type ComponentType => typeof(IPostDeserializationCorrectionService);
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // The firmware version is handed over so the service can decide once, at construction,
            // whether it has anything to correct.
            return new AccessoriesLEAudioFeatureCorrectionService(context.FirmwareConfigurationVersion);
        }
    }
}
