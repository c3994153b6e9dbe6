/*
 * Builds the acoustic-option recommendation service for a fitting context, but only when that
 * context holds an acoustic-options selection service. IsComponentSupportedFor gates creation on
 * that service alone. CreateComponent then takes the patient-information, fitting-configuration
 * and acoustic-options features, plus the selection service, from the context's collections. It
 * passes them, with the hearing-aid configuration and the simulated flag, to
 * AcousticOptionRecommendationService.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.AcousticOptionsRecommendations.Implementation;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
using PRINOZO.VirtualFitting.Services.Framework;
using System;
using System.Linq;

namespace PRINOZO.Fitting.Services.AcousticOptionsRecommendations.Factory
{
    public class AcousticOptionsRecommendationsServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType
        {
            get; 
        } = typeof(IAcousticOptionRecommendationService);

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // Only the selection service is required here; the three features fetched in
            // CreateComponent are not checked, so a missing one reaches the constructor as null.
            return context.VirtualFittingServices.OfType<IAcousticOptionsSelectionService>().Any();
        }

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // Each lookup takes the first matching entry. FirstOrDefault gives null when nothing
            // matches, and casting that null to the interface yields null rather than throwing.
            var customerInfoFeature = (IPatientInformationFeature)context.VirtualFittingFeatures.FirstOrDefault(service => service is IPatientInformationFeature);
            var fittingConfigurationFeature = (IFittingConfigurationFeature)context.VirtualFittingFeatures.FirstOrDefault(service => service is IFittingConfigurationFeature);
            var acousticOptionsFeature = (IAcousticOptionsFeature)context.VirtualFittingFeatures.FirstOrDefault(service => service is IAcousticOptionsFeature);
            var optionsService = (IAcousticOptionsSelectionService)context.VirtualFittingServices.FirstOrDefault(service => service is IAcousticOptionsSelectionService);

            // The constructor's parameter order differs from the lookup order: the hearing-aid
            // configuration goes second, between patient information and fitting configuration.
            return new AcousticOptionRecommendationService(customerInfoFeature, context.HearingAidConfiguration, fittingConfigurationFeature,
                acousticOptionsFeature, optionsService, context.IsSimulated);
        }
    }
}
