/*
 * Builds the environments service when the context holds exactly one environments feature. It
 * passes the service the hearing aid and preset configuration, the patient-information and
 * fitting-configuration features, and a flag read from service data. The support check tolerates a
 * null context or a null feature list, but CreateComponent does not, so it relies on that check
 * passing first.
 */
namespace PRINOZO.VirtualFitting.Services.Environments.Factory
{
    using Environments;
    using Features.Environments;
    using Features.PatientInfo;
    using Framework;
    using Implementation;
    using System;
    using System.Linq;
    using PRINOZO.Common.Extensions.System;
	using PRINOZO.VirtualFitting.Features.FittingConfiguration;

	/// <summary>
	/// Factory for the <see cref="IEnvironmentsService"/>.
	/// </summary>
	public class EnvironmentsServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // only requires the environments feature
            return context?.Features?.OfType<IEnvironmentsFeature>().SingleOrDefault() != null;
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(IEnvironmentsService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // SingleOrDefault throws if a feature type occurs more than once. The next two lookups
            // may yield null, since support needs only the environments feature.
            var environmentsFeature = context.Features.OfType<IEnvironmentsFeature>().SingleOrDefault();
            var patientInformationFeature = context.Features.OfType<IPatientInformationFeature>().SingleOrDefault();
            var fittingConfigurationFeature = context.Features.OfType<IFittingConfigurationFeature>().SingleOrDefault();
            bool setMemories2Through4ToDisabledOnCustoms = false;

            var serviceData = context.ServiceDataDictionary;
            // Without an "EnvironmentsService" entry the flag stays false. With one, its
            // AdditionalData value goes through Convert.ToBoolean, so a string "True" gives true.
            if (serviceData.ContainsKey("EnvironmentsService"))
            {
	            setMemories2Through4ToDisabledOnCustoms = Convert.ToBoolean(serviceData["EnvironmentsService"].AdditionalData["SetMemories234ToDisabledOnCustoms"]);
            }

            return new EnvironmentsService(context.HearingAidConfiguration, context.PresetConfiguration, patientInformationFeature, fittingConfigurationFeature, environmentsFeature, setMemories2Through4ToDisabledOnCustoms);
        }
    }
}
