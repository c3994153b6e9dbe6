/*
 * Creates the V3 acoustic model optimization service from the hearing aid configuration, and
 * offers it only when the real-ear data feature reports that optimization type.
 */
using System.Linq;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3.Implementation;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3.Factory
{
    public class AcousticModelOptimizationV3ServiceFactory : VirtualFittingServiceFactory
    {
        /// <summary>
        /// Supported only when the real-ear data feature names the V3 optimization.
        /// </summary>
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // Only the first real-ear data feature in the list counts; with none, amoFeature is
            // null, the comparison is false and the service is not offered.
            var amoFeature = context.Features.OfType<IMeasuredRealEarDataFeature>().FirstOrDefault();
            return amoFeature?.SupportedAcousticModelOptimizationType == AcousticModelOptimizationType.AcousticModelOptimizationV3;
        }

        public override System.Type ComponentType => typeof(IAcousticModelOptimizationV3Service);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Uses the default algorithms, because no overrides are passed.
            return new AcousticModelOptimizationV3Service(context.HearingAidConfiguration);
        }
    }
}
