/*
 * Lists the fitting service factories for the PC build and exposes them through the framework's
 * fitting service discovery API. The constructor builds one list of factory instances and wraps it
 * in a ManualComponentDiscoveryMechanism held in a readonly field. Both overrides forward straight
 * to that wrapped mechanism, so the list built in the constructor is the only source of what
 * callers receive. A service factory therefore has to be added to this list to be offered on PC.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Fitting.Services.AccessoryPairing.Factory;
using PRINOZO.Fitting.Services.AcousticOptionsRecommendations.Factory;
using PRINOZO.Fitting.Services.AnsiTest.Factory;
using PRINOZO.Fitting.Services.AsynchronousRemoteProgramming.Factory;
using PRINOZO.Fitting.Services.CognitiveAcuity.Factory;
using PRINOZO.Fitting.Services.Correction.Factory;
using PRINOZO.Fitting.Services.CustomPresetCreation.Factory;
using PRINOZO.Fitting.Services.DataLog.Factory;
using PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Factory;
using PRINOZO.Fitting.Services.FeedbackCancellation.Factory;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.Framework.Discovery;
using PRINOZO.Fitting.Services.LEAudioDevice.Factory;
using PRINOZO.Fitting.Services.OppositeSidePairing.Factory;
using PRINOZO.Fitting.Services.ParameterTransformations.Factory;
using PRINOZO.Fitting.Services.RealTime.Factory;
using PRINOZO.Fitting.Services.ReceiverChange.Factory;
using PRINOZO.Fitting.Services.SelfCheck.Factory;
using PRINOZO.Fitting.Services.SessionConnect.Factory;
using PRINOZO.Fitting.Services.Soundpoint.Factory;
using PRINOZO.Fitting.Services.SpeechLanguageLoading.Factory;
using PRINOZO.Fitting.Services.SwapFit.Factory;
using PRINOZO.Fitting.Services.SwapFit.Factory.SubServices;
using PRINOZO.Fitting.Services.Tinnitus;
using PRINOZO.Fitting.Services.VentRecommendation.Factory;

namespace PRINOZO.App.HearingAid.PC;

/// <summary>
/// It uses composition instead of passing the list to a base constructor: the base's abstract
/// members are satisfied by forwarding to the inner manual mechanism.
/// </summary>
public class PCFittingServiceDiscoveryMechanism : FittingServiceDiscoveryMechanism
{
    /// <summary>
    /// Assigned once in the constructor and never replaced, so every call to either override works
    /// against the same set of factory instances for the lifetime of this object.
    /// </summary>
    private readonly ManualComponentDiscoveryMechanism<FittingServiceFactory, FittingServiceFactoryContext>
        _mechanism;

    /// <summary>
    /// All factories are constructed with no arguments, so none of them depends on state available
    /// at this point.
    /// </summary>
    public PCFittingServiceDiscoveryMechanism()
    {
        // The list mixes standalone service factories with sub-service factories used under the
        // swap-fit service. Both kinds are registered side by side here, so removing the
        // SwapFitServiceFactory entry leaves its sub-service factories listed but without that
        // service.
        List<FittingServiceFactory> availableComponents = new List<FittingServiceFactory>
        {
            new AccessoriesSwapFitSubServiceFactory(),
            new AccessoriesLEAudioSwapFitSubServiceFactory(),
            new AccessoryPairingServiceFactory(),
            new LEAudioDeviceServiceFactory(),
            new AcousticOptionsRecommendationsServiceFactory(),
            new AdaptiveTuningSwapFitSubServiceFactory(),
            new AdvancedEnvironmentClassificationSwapFitSubServiceFactory(),
            new AnsiTestServiceFactory(),
            new AppleChangeEnvironmentUpdatingServiceFactory(),
            new AppleChangeNotificationParameterTransformingServiceFactory(),
            new AsyncRemoteProgrammingAcceptAdjustmentServiceFactory(),
            new AudioInputSwapFitSubServiceFactory(),
            new CognitiveAcuityServiceFactory(),
            new CrosCorrectionServiceFactory(),
            new CrosSwapFitSubServiceFactory(),
            new CustomPresetCreationServiceFactory(),
            new DataLogServiceFactory(),
            new DataLogSwapFitSubServiceFactory(),
            new DeviceFirmwareUpdateFactoryServiceFactory(),
            new DirectionalitySwapFitSubServiceFactory(),
            new EmergencyManagementSwapFitSubServiceFactory(),
            new FeedbackCancellationInitializationServiceFactory(),
            new FeedbackCancellationSwapFitSubServiceFactory(),
            new FittingConfigurationSwapFitSubServiceFactory(),
            new FrequencyTranslationSwapFitSubServiceFactory(),
            new HearingAidStateServiceFactory(),
            new GainAcclimationSwapFitSubServiceFactory(),
            new IndicatorPhraseLoadingServiceFactory(),
            new IndicatorsSwapFitSubServiceFactory(),
            new MecoSoundpointServiceFactory(),
            new MecoSwapFitSubServiceFactory(),
            new OppositeSidePairingServiceFactory(),
            new PowerManagementSwapFitSubServiceFactory(),
            new PresetEnabledSwapFitSubServiceFactory(),
            new RealTimeDataAcousticViewProviderFactory(),
            new RealTimeServiceFactory(),
            new ReceiverChangeFittingServiceFactory(),
            new RemoteProgrammingSwapFitSubServiceFactory(),
            new SelfCheckServiceFactory(),
            new SessionConnectServiceFactory(),
            new SpeechLanguageLoadingServiceFactory(),
            new SwapFitServiceFactory(),
            new TinnitusRamUpdateServiceFactory(),
            new TinnitusSoundpointServiceFactory(),
            new TinnitusSwapFitSubServiceFactory(),
            new TouchToneOnDemandSwapFitSubServiceFactory(),
            new UserControlsSwapFitSubServiceFactory(),
            new VentRecommendationServiceFactory(),
            new VolumeControlSwapFitSubServiceFactory()
        };

        // Both generic arguments must match the base types used by the overrides,
        // FittingServiceFactory for the components and FittingServiceFactoryContext for their
        // context, or the forwarded results would not type-check.
        _mechanism = new ManualComponentDiscoveryMechanism<FittingServiceFactory, FittingServiceFactoryContext>(
            availableComponents);
    }

    /// <summary>
    /// The error callback is optional and defaults to null. It is passed through unchanged, so how
    /// a load error is reported, and whether it is reported at all when no callback is given, is up
    /// to the inner mechanism.
    /// </summary>
    public override IEnumerable<FittingServiceFactory> AvailableComponents(
        Action<Type, Exception> onLoadError = default)
    {
        // Returns whatever the inner mechanism yields for the list given in the constructor, with
        // no filtering or reordering here.
        return _mechanism.AvailableComponents(onLoadError);
    }

    /// <summary>
    /// The known types come from the same wrapped mechanism, so they follow the registered factory
    /// list and need no separate upkeep when a factory is added or removed.
    /// </summary>
    public override IEnumerable<Type> SerializationKnownTypes()
    {
        // The result is forwarded unchanged, so any change to how the known types are derived
        // belongs in the inner mechanism.
        return _mechanism.SerializationKnownTypes();
    }
}
