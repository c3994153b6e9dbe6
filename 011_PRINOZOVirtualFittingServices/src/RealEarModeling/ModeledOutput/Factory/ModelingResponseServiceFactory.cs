/*
 * Builds IModelingResponseService for Meco-capable devices, choosing three-segment or four-segment
 * spectrum helpers from the firmware configuration version. The chosen response-spectrum extender
 * feeds both the Akima smoothing and the service itself. The max-output calculation also receives
 * a flag derived from the Meco firmware channel count.
 */
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Factory
{
    /// <copydocfrom cref="VirtualFittingServiceFactory"/>
    public class ModelingResponseServiceFactory : VirtualFittingServiceFactory
    {
        /// <copydocfrom cref="VirtualFittingServiceFactory" />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return context.IsFeatureSupported<IMecoFeature>();
        }

        /// <copydocfrom cref="VirtualFittingServiceFactory" />
        public override System.Type ComponentType => typeof(IModelingResponseService);

        /// <copydocfrom cref="VirtualFittingServiceFactory" />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Three-segment is the fallback whenever the firmware version does not report
            // four-segment EA model support.
            var isThreeSegmentEAModel = !context.FirmwareConfigurationVersion.SupportsFourSegmentEAModel();

            // The casts to the interface give both conditional branches a common type.
            var responseSpectrumDefinitionExtender = isThreeSegmentEAModel
                                                         ? new ThreeSegmentModeledResponseSpectrumDefinitionExtender() as IModeledResponseSpectrumDefinitionExtender
                                                         : new FourSegmentModeledResponseSpectrumDefinitionExtender() as IModeledResponseSpectrumDefinitionExtender;

            var maxOutputSpectrumDefinition = isThreeSegmentEAModel
                                                  ? new ThreeSegmentMaxOutputSpectrumDefinitionProvider() as IMaxOutputSpectrumDefinitionProvider
                                                  : new FourSegmentMaxOutputSpectrumDefinitionProvider() as IMaxOutputSpectrumDefinitionProvider;

            // This same extender instance is later passed to the service too, so smoothing and
            // service share one extender.
            var akimaSmoothing = new ModeledResponseAkimaSmoothing(responseSpectrumDefinitionExtender);
            // The flag is true only above 16 channels: 20 channels gives true, exactly 16 gives
            // false.
            var maxOutputCalculation = new MaxOutputCalculation(context.ChannelConfiguration.MecoFirmwareChannelCount > 16, maxOutputSpectrumDefinition);

            return new ModelingResponseService(akimaSmoothing,
                                               maxOutputCalculation,
                                               responseSpectrumDefinitionExtender);
        }
    }
}
