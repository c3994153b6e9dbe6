/*
 * Exposes IMaxStableGainService to the service framework. When the context reports the Meco
 * feature, IsComponentSupportedFor says yes and CreateComponent returns a new
 * MaxStableGainService; nothing else from the context is read.
 */
using System;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Factory
{
    /// <copydocfrom cref="VirtualFittingServiceFactory"/>
    public class MaxStableGainServiceFactory : VirtualFittingServiceFactory
    {
        /// <copydocfrom cref="VirtualFittingServiceFactory" />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // Support depends only on the Meco feature; firmware version and channel layout play
            // no part.
            return context.IsFeatureSupported<IMecoFeature>();
        }

        /// <copydocfrom cref="VirtualFittingServiceFactory" />
        public override System.Type ComponentType => typeof(IMaxStableGainService);

        /// <copydocfrom cref="VirtualFittingServiceFactory" />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // The context is not read here, so each call yields an identically built,
            // parameterless service.
            return new MaxStableGainService();
        }
    }
}
