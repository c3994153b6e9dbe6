/*
 * Supplies ITinnitusTargetMatchService only when the tinnitus, fitting configuration and patient
 * information features are all supported. The service is built from an audiogram-shaped target, a
 * custom stimulus validation over the tinnitus fine-tuning subgroup channels, and the factory's
 * tinnitus option for ignoring preset linking.
 */
using System;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Features.Tinnitus.Implementation;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.TargetMatch.Implementation;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Factory
{
    public class TinnitusTargetMatchServiceFactory : VirtualFittingServiceFactory
    {
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return IsTinnitusTargetMatchSupported(context);
        }

        public override Type ComponentType => typeof(ITinnitusTargetMatchService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            var audiogramShapedTarget = new TinnitusAudiogramShapedTarget(context.Logger);
            var fittingConfiguration = new TinnitusCustomStimulusValidation(context.ChannelConfiguration.TinnitusFineTuningSubGroupChannels);
            return new TinnitusTargetMatchService(audiogramShapedTarget, fittingConfiguration, context.Logger, context.FactoryOptions.Tinnitus.IgnorePresetLinking);
        }

        /// <summary>
        /// This is public and static so the same three-feature test can be used outside
        /// IsComponentSupportedFor. All three features must be present.
        /// </summary>
        public static bool IsTinnitusTargetMatchSupported(VirtualFittingServiceFactoryContext context)
        {
            return context.IsFeatureSupported<ITinnitusFeature>()
                   && context.IsFeatureSupported<IFittingConfigurationFeature>()
                   && context.IsFeatureSupported<IPatientInformationFeature>();
        }
    }
}
