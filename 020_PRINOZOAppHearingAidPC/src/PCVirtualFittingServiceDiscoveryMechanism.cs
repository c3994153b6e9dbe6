/*
 * Registers the virtual fitting service factories for the PC build with the base virtual fitting
 * service discovery mechanism. It uses the same pattern as the PC feature discovery: the
 * constructor calls a static method that builds a fresh list, and passes it through the base's
 * Manual helper into the base constructor. The list holds top-level service factories, such as
 * best-fit, environments, correction and modeling services, together with their best-fit and
 * environments sub-service factories. Only the factories named in that list reach the base class
 * from here, so a new service has to be added there to be supplied on PC.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3.Factory;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection.Factory;
using PRINOZO.VirtualFitting.Services.BestFit.Factory;
using PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices;
using PRINOZO.VirtualFitting.Services.Correction.Factory;
using PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Factory;
using PRINOZO.VirtualFitting.Services.Environments.Factory;
using PRINOZO.VirtualFitting.Services.Environments.Factory.SubServices;
using PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling.Factory;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Discovery;
using PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling.Factory;
using PRINOZO.VirtualFitting.Services.GainAcclimation.Factory;
using PRINOZO.VirtualFitting.Services.MeasuredRealEar.Factory;
using PRINOZO.VirtualFitting.Services.PresetLinking.Factory;
using PRINOZO.VirtualFitting.Services.PresetMovement.Factory;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion.Factory;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider.Factory;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Factory;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Factory;
using PRINOZO.VirtualFitting.Services.TargetMatch.Factory;
using PRINOZO.VirtualFitting.Services.ThresholdKneepointUpdate.Factory;
using PRINOZO.VirtualFitting.Services.Tinnitus.Factory;

namespace PRINOZO.App.HearingAid.PC;

/// <summary>
/// All behaviour comes from the base class. This subclass only chooses which factories the base is
/// constructed with.
/// </summary>
public class PCVirtualFittingServiceDiscoveryMechanism : VirtualFittingServiceDiscoveryMechanism
{
    /// <summary>
    /// The factory list is evaluated as a constructor-initializer argument, so every new instance
    /// builds and owns a separate set of factory objects.
    /// </summary>
    public PCVirtualFittingServiceDiscoveryMechanism()
        : base(Manual(GetPcServiceFactories())) { }

    /// <summary>
    /// Declared static because instance members cannot be used in a base(...) initializer, since
    /// the object does not exist yet when that argument is evaluated.
    /// </summary>
    private static IReadOnlyList<VirtualFittingServiceFactory> GetPcServiceFactories()
    {
        // Returned as IReadOnlyList so the caller sees it as read-only. Sub-service factories,
        // such as AccessoriesBestFitSubServiceFactory or TinnitusEnvironmentsSubServiceFactory,
        // sit in the same flat list as the BestFitServiceFactory and EnvironmentsServiceFactory
        // they are named for. Removing one of those parent factories therefore does not remove its
        // sub-services from this list. TargetGenerationServiceFactory is the only entry built with
        // arguments: two literal false flags and a null third argument. Any change to those values
        // applies to every instance of this PC mechanism.
        return new List<VirtualFittingServiceFactory>
        {
            new AccessoriesBestFitSubServiceFactory(),
            new LEAudioAccessoriesBestFitSubServiceFactory(),
            new AccessoriesLEAudioFeatureCorrectionServiceFactory(),
            new AcousticModelOptimizationV3ServiceFactory(),
            new AcousticOptionsSelectionServiceFactory(),
            new AcousticViewConversionServiceFactory(),
            new AdaptiveTuningBestFitSubServiceFactory(),
            new AdaptiveTuningCorrectionServiceFactory(),
            new AdvancedEnvironmentClassificationBestFitSubServiceFactory(),
            new AecEnvironmentsSubServiceFactory(),
            new AudioInputBestFitSubServiceFactory(),
            new BestFitServiceFactory(),
            new CrosBestFitSubServiceFactory(),
            new CrosEnvironmentsSubServiceFactory(),
            new CustomPresetUpgradeServiceFactory(),
            new DataLogBestFitSubServiceFactory(),
            new DirectionalityAndFeedbackBestFitSubServiceFactory(),
            new DirectionalityEnvironmentsSubServiceFactory(),
            new TalnomexBasedAcousticModelingServiceFactory(),
            new EnvironmentsServiceFactory(),
            new FeedbackCancellationBestFitSubServiceFactory(),
            new FeedbackCancellerEnvironmentsSubServiceFactory(),
            new FeedbackPotentialBestFitSubServiceFactory(),
            new FourSegmentThresholdKneepointServiceFactory(),
            new FrequencyTranslationBestFitSubServiceFactory(),
            new FrequencyTranslationEnvironmentsSubServiceFactory(),
            new FrequencyTranslationModelingServiceFactory(),
            new GainAcclimationServiceFactory(),
            new IndicatorBestFitSubServiceFactory(),
            new InputStimulusProviderServiceFactory(),
            new MaximumGainDetectionServiceFactory(),
            new MaxStableGainServiceFactory(),
            new MeasuredRealEarServiceFactory(),
            new MecoBestFitSubServiceFactory(),
            new MecoEnvironmentsSubServiceFactory(),
            new ModelingResponseServiceFactory(),
            new ParameterSetBestFitSubServiceFactory(),
            new PotentialFeedbackServiceFactory(),
            new PresetEnabledEnvironmentsSubServiceFactory(),
            new PresetEnabledBestFitSubServiceFactory(),
            new PresetLinkingServiceFactory(),
            new PresetMovementServiceFactory(),
            new StreamingBestFitSubServiceFactory(),
            new TargetGenerationServiceFactory(false, false, null),
            new TargetMatchBestFitSubServiceFactory(),
            new TargetMatchServiceFactory(),
            new TinnitusBestFitSubServiceFactory(),
            new TinnitusEnvironmentsSubServiceFactory(),
            new TinnitusCorrectionServiceFactory(),
            new TinnitusCustomAcousticStimulusServiceFactory(),
            new TinnitusModelingServiceFactory(),
            new TinnitusSpectralTiltServiceFactory(),
            new TinnitusTargetMatchBestFitSubServiceFactory(),
            new TinnitusTargetMatchServiceFactory(),
            new ThresholdKneePointCorrectionServiceFactory(),
            new UndoSerializerServiceFactory(),
            new UserControlsBestFitSubServiceFactory(),
            new VolumeControlBestFitSubServiceFactory(),
            new WirelessBestFitSubServiceFactory(),
            new PowerManagementBestFitSubServiceFactory()
        };
    }
}
