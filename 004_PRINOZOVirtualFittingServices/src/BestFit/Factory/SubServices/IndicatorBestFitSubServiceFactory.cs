/*
 * Builds the indicator best fit sub-service, offered only when best fit is supported and the first
 * IIndicatorsFeature in the context lists at least one indicator. Creation picks a four-segment or
 * three-segment indicator frequency initialization service from the firmware configuration version
 * and hands it, with that version, to the sub-service.
 */
using System.Linq;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.IndicatorFrequency.Implementation;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the Indicator Best Fit sub-service
    /// </summary>
    public class IndicatorBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // The 'as' cast yields null when no indicators feature exists. The null check below
            // must stay ahead of the AllIndicators call, and the && operator keeps that order.
            var indicatorFeature = context.Features.FirstOrDefault(feature => feature is IIndicatorsFeature) as IIndicatorsFeature;
            return BestFitServiceFactory.IsBestFitSupported(context)
                && indicatorFeature != null
                && indicatorFeature.AllIndicators.Any();
        }

        /// <summary>
        /// Each concrete VirtualFittingServiceFactory should define what is its ComponentType
        /// </summary>
        public override System.Type ComponentType => typeof(IBestFitSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            IIndicatorFrequencyInitializationService indicatorFrequencyInitializationService;
            // Firmware that supports the four-segment EA model gets the four-segment initializer,
            // and every other version falls back to the three-segment one.
            if (context.FirmwareConfigurationVersion.SupportsFourSegmentEAModel())
            {
                indicatorFrequencyInitializationService = new FourSegmentIndicatorFrequencyInitializationService();
            }
            else
            {
                indicatorFrequencyInitializationService = new ThreeSegmentIndicatorFrequencyInitializationService();
            }

            return new IndicatorBestFitSubService(
                indicatorFrequencyInitializationService,
                context.FirmwareConfigurationVersion);
        }
    }
}
