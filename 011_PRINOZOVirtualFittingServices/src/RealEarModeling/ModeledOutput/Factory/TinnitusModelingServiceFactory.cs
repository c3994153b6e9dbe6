/*
 * Builds ITinnitusModelingService when the tinnitus feature is present. Whether the firmware
 * version supports the four-segment EA model decides which bandwidth calculator and model-input
 * calculator are used. Both calculators go into a TinnitusModelFactory, which the service receives
 * together with the hearing aid configuration id.
 */
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Factory
{
    public class TinnitusModelingServiceFactory : VirtualFittingServiceFactory
    {
        public override System.Type ComponentType => typeof(ITinnitusModelingService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // The test is the reverse of the three-segment flag used for modeled responses, but
            // the outcome matches: four-segment classes only when the firmware supports them.
            var firmwareSupports4SegmentEAModel = context.FirmwareConfigurationVersion.SupportsFourSegmentEAModel();

            var bandWidthCalculator = firmwareSupports4SegmentEAModel
                                          ? new FourSegmentTinnitusBandWidthCalculator() as ITinnitusBandWidthCalculator
                                          : new ThreeSegmentTinnitusBandWidthCalculator() as ITinnitusBandWidthCalculator;

            var modelInputCalculator = firmwareSupports4SegmentEAModel
                                           ? new FourSegmentTinnitusModelInputCalculator() as ITinnitusModelInputCalculator
                                           : new ThreeSegmentTinnitusModelInputCalculator() as ITinnitusModelInputCalculator;

            // Both calculators always come from the same segment family, since one flag picks
            // both.
            var factory = new TinnitusModelFactory(bandWidthCalculator, modelInputCalculator);

            // The configuration id is passed alongside the factory, so each service instance is
            // tied to this context's hearing aid configuration.
            return new TinnitusModelingService(
                factory,
                context.HearingAidConfiguration.HearingAidConfigurationId);
        }

        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return context.IsFeatureSupported<ITinnitusFeature>();
        }
    }
}
