/*
 * Builds the gain-acclimation service from the features in the factory context by combining a
 * manual sub-service with an optional automatic one. Both sub-services get a
 * GainAcclimationPositionChangeCalculator whose offset provider depends on the firmware channel
 * count. Below 24 channels the provider is a sixteen-channel one fed by a PureToneAverageProvider
 * built from the patient-information and fitting-configuration features. Otherwise it is the
 * target-based twenty-four-channel provider fed by the environments feature. The automatic
 * sub-service is null when the access feature exposes no automatic access.
 */
using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Factory
{
    public class GainAcclimationServiceFactory : VirtualFittingServiceFactory
    {
        /// <summary>
        /// Registers this factory under IGainAcclimationService, the type that CreateComponent
        /// returns.
        /// </summary>
        public override Type ComponentType => typeof(IGainAcclimationService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // SingleOrDefault gives null when the context has no access feature and throws when it
            // has more than one. IsComponentSupportedFor tests that this feature is supported.
            IGainAcclimationServiceAccess feature = context
                .ThrowIfNull(nameof(context))
                .Features
                .OfType<IGainAcclimationServiceAccess>()
                .SingleOrDefault();

            IManualGainAcclimationSubService manualGainAcclimationSubService = CreateManualGainAcclimationSubService(feature, context);

            IAutomaticGainAcclimationSubService automaticGainAcclimationSubService = CreateAutomaticGainAcclimationSubService(feature, context);

            return new Implementation.GainAcclimationService(manualGainAcclimationSubService, automaticGainAcclimationSubService);
        }

        private static IAutomaticGainAcclimationSubService CreateAutomaticGainAcclimationSubService(IGainAcclimationServiceAccess feature, VirtualFittingServiceFactoryContext context)
        {
            // Without automatic access, the composite service receives a null automatic
            // sub-service rather than an exception.
            if (feature.AutomaticGainAcclimationServiceAccess == null)
            {
                return null;
            }

            IGainAcclimationOffsetProvider offsetProvider;

            // The split is on the firmware channel count: 16 takes this branch, and 24 or more
            // takes the target-based provider. The sixteen-channel provider is sized by
            // MecoProductChannels.Count, not by the firmware count.
            if (context.ChannelConfiguration.MecoFirmwareChannelCount < 24)
            {
                var patientInfo =
                context
                .Features
                .OfType<IPatientInformationFeature>()
                .SingleOrDefault();
                var fittingConfiguration =
                context
                .Features
                .OfType<IFittingConfigurationFeature>()
                .SingleOrDefault();

                PureToneAverageProvider pureToneAverageProvider = new PureToneAverageProvider(patientInfo, fittingConfiguration);

                offsetProvider =
                    new AutomaticGainAcclimationSixteenChannelOffsetProvider(
                        context.ChannelConfiguration.MecoProductChannels.Count,
                        pureToneAverageProvider: pureToneAverageProvider);
            }
            else
            {
                offsetProvider =
                    Get24ChannelOffsetProvider(context
                .Features
                .OfType<IEnvironmentsFeature>()
                .SingleOrDefault());
            }

            GainAcclimationPositionChangeCalculator positionChangeCalculator = new GainAcclimationPositionChangeCalculator(offsetProvider);

            // Uses the shared AutomaticGainAcclimationStepIncrementSchedule.Common rather than
            // building a schedule per service.
            return new AutomaticGainAcclimationSubService(
                feature.AutomaticGainAcclimationServiceAccess,
                positionChangeCalculator,
                stepIncrementSchedule: AutomaticGainAcclimationStepIncrementSchedule.Common,
                context.ChannelConfiguration);
        }

        private static IManualGainAcclimationSubService CreateManualGainAcclimationSubService(IGainAcclimationServiceAccess feature, VirtualFittingServiceFactoryContext context)
        {
            // Each lookup yields null when the context lacks that feature, and the result is
            // passed on unchecked to the sub-service and its helpers.
            IMecoFeature mecoFeature = context
                .Features
                .OfType<IMecoFeature>()
                .SingleOrDefault();
            IEnvironmentsFeature environmentsFeature = context
                .Features
                .OfType<IEnvironmentsFeature>()
                .SingleOrDefault();
            IPresetLinkingFeature presetLinkingFeature = context
                .Features
                .OfType<IPresetLinkingFeature>()
                .SingleOrDefault();
            IPresetEnabledFeature presetEnabledFeature = context
                .Features
                .OfType<IPresetEnabledFeature>()
                .SingleOrDefault();
            IFittingConfigurationFeature fittingConfigurationFeature =
                context
                .Features
                .OfType<IFittingConfigurationFeature>()
                .SingleOrDefault();

            IGainAcclimationOffsetProvider offsetProvider;

            // Uses the same channel-count split as the automatic path, but the manual
            // sixteen-channel provider takes only the pure-tone average source and no channel
            // count.
            if (context.ChannelConfiguration.MecoFirmwareChannelCount < 24)
            {
                var patientInfo = context.Features.OfType<IPatientInformationFeature>().SingleOrDefault();
                offsetProvider = new ManualGainAcclimationSixteenChannelOffsetProvider(new PureToneAverageProvider(patientInfo, fittingConfigurationFeature));
            }
            else
            {
                offsetProvider = Get24ChannelOffsetProvider(environmentsFeature);
            }

            var positionChangeCalculator = new GainAcclimationPositionChangeCalculator(offsetProvider);

            // The fitting processor reads the environments and fitting-configuration features, the
            // same ones the offset providers use.
            var fittingProcessor = new CompetitiveFitProcessor(environmentsFeature, fittingConfigurationFeature);

            // The manual sub-service is created on every call, even when
            // ManualGainAcclimationServiceAccess is null; that value is passed through unchanged.
            return new ManualGainAcclimationSubService(
                feature.ManualGainAcclimationServiceAccess,
                mecoFeature,
                environmentsFeature,
                presetLinkingFeature,
                presetEnabledFeature,
                positionChangeCalculator,
                context.ChannelConfiguration,
                context.PresetConfiguration,
                fittingProcessor);
        }

        /// <summary>
        /// Both sub-services go through this helper, so the twenty-four-channel offsets use the
        /// same target-based logic; each call creates a new provider.
        /// </summary>
        private static IGainAcclimationOffsetProvider Get24ChannelOffsetProvider(IEnvironmentsFeature environmentsFeature)
        {

            return new TargetBasedTwentyFourChannelOffsetProvider(environmentsFeature);
        }

        /// <summary>
        /// Support depends only on whether the context supports IGainAcclimationServiceAccess, the
        /// feature CreateComponent looks up first.
        /// </summary>
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return context
                .ThrowIfNull(nameof(context))
                .IsFeatureSupported<IGainAcclimationServiceAccess>();
        }
    }
}
