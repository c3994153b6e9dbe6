/*
 * Lets the service framework build a TalnomexBasedAcousticModelingService, exposed as
 * ITalnomexBasedAcousticModelingService. It does so only when the context's measured real-ear data
 * feature supports automatic acoustic model optimization and the hearing aid is not a CROS device.
 */
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling.Implementation;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling.Factory
{
    public class TalnomexBasedAcousticModelingServiceFactory : VirtualFittingServiceFactory
    {
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // With no such feature, the null-conditional yields null, which never equals
            // Automatic, so the factory reports the service as unsupported.
            var amoFeature = context.Features.OfType<IMeasuredRealEarDataFeature>().FirstOrDefault();
            return amoFeature?.SupportedAcousticModelOptimizationType == AcousticModelOptimizationType.Automatic
                    && context.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.Cros;
        }

        public override System.Type ComponentType => typeof(ITalnomexBasedAcousticModelingService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Only the context logger is passed, so both providers fall back to their default
            // implementations.
            return new TalnomexBasedAcousticModelingService(context.Logger);
        }
    }
}
