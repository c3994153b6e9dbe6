/*
 * Supplies ITargetMatchService wherever the Meco feature is supported. CreateComponent needs a
 * gain limit repository and builds an algorithm chain only for 24-channel Meco firmware. It wraps
 * that algorithm, together with the optional target match notifier feature, in a
 * TargetMatchService.
 */
using System;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.TargetMatchNotifier;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.TargetMatch.Implementation;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Factory
{
    public class TargetMatchServiceFactory : VirtualFittingServiceFactory
    {
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return context.IsFeatureSupported<IMecoFeature>();
        }

        public override Type ComponentType => typeof(ITargetMatchService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            var dataCacheRepository = context.RepositoryContainer.GetRepository<DataAccess.IGainLimitProvider>();

            // A missing repository stops creation here, before any algorithm object is built.
            if (dataCacheRepository == null)
            {
                throw new InvalidOperationException($"A repository which implements {nameof(DataAccess.IGainLimitProvider)} could not be found.");
            }

            ITargetMatchAlgorithm targetMatchAlgorithm;
            int mecoChannelCount = context.ChannelConfiguration.MecoFirmwareChannelCount;

                // Only a count of 24 has an algorithm. Any other count throws; for example, 16
                // gives "16 channels are not yet supported".
                if (mecoChannelCount == 24)
                {
                    // One frequency provider instance is shared by the target match functions and
                    // the delta calculator, so both work from the same frequencies.
                    var targetMatchFrequencyProvider = new TargetMatchFrequencyProvider10K(context.ChannelConfiguration);
                    targetMatchAlgorithm = new ThreeGain24ChannelTargetMatchAlgorithm(
                        targetMatchFunctions: new TwentyFourChannelTargetMatchFunctions(
                            targetMatchFrequencyProvider: targetMatchFrequencyProvider,
                            targetMatchDeltaCalculator: new ThreeGainTargetMatchDeltaCalculator(targetMatchFrequencyProvider, context.ChannelConfiguration),
                            gainLimitProvider: dataCacheRepository,
                            digitalParameterValuesQuantizer: context.ParameterPropertyAndQuantizationAccess,
                            targetMatchParameterIdentifierProvider: new TargetMatchParameterIdentifierProvider(context.FirmwareConfigurationVersion)));
                }
                else
                {
                    throw new ArgumentException(FormattableString.Invariant($"{mecoChannelCount} channels are not yet supported"));
                }

            // SingleOrDefault gives null when no feature implements the notifier access. It throws
            // if more than one feature does.
            ITargetMatchNotifierTargetMatchServiceAccess notifierService = context.Features.OfType<ITargetMatchNotifierTargetMatchServiceAccess>().SingleOrDefault();
            // The final constructor argument is passed as null.
            return new TargetMatchService(
                    targetMatchAlgorithm, 
                    context.HearingAidConfiguration, 
                    context.FirmwareConfigurationVersion, 
                    context.LogicalParameterInterfaceVersion, 
                    context.ChannelConfiguration, 
                    notifierService, 
                    context.Logger, 
                    null);
        }
    }
}
