/*
 * Supplies the fixed set of feature factories for the PC build of the app to the base feature
 * discovery mechanism. The parameterless constructor builds a new list of factory instances and
 * hands it, through the base class's static Manual helper, to the base constructor. No other
 * source of factories appears here, so a feature factory must be added to this list for this
 * mechanism to supply it. Some factories take literal constructor flags, so every instance of this
 * class gets the same configuration for them.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Accessories.Factory;
using PRINOZO.VirtualFitting.Features.AcousticOptions.Factory;
using PRINOZO.VirtualFitting.Features.AEC.Factory;
using PRINOZO.VirtualFitting.Features.AudioInput.Factory;
using PRINOZO.VirtualFitting.Features.CROS.Factory;
using PRINOZO.VirtualFitting.Features.DataLog.Factory;
using PRINOZO.VirtualFitting.Features.Directionality.Factory;
using PRINOZO.VirtualFitting.Features.EmergencyManagement.Factory;
using PRINOZO.VirtualFitting.Features.Environments.Factory;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation.Factory;
using PRINOZO.VirtualFitting.Features.FittingConfiguration.Factory;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Discovery;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation.Factory;
using PRINOZO.VirtualFitting.Features.GainAcclimation.Factory;
using PRINOZO.VirtualFitting.Features.Indicators.Factory;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData.Factory;
using PRINOZO.VirtualFitting.Features.Meco.Factory;
using PRINOZO.VirtualFitting.Features.MobileCatchAll.Factory;
using PRINOZO.VirtualFitting.Features.PatientInfo.Factory;
using PRINOZO.VirtualFitting.Features.PowerManagement.Factory;
using PRINOZO.VirtualFitting.Features.PresetEnabled.Factory;
using PRINOZO.VirtualFitting.Features.PresetLinking.Factory;
using PRINOZO.VirtualFitting.Features.RemoteProgramming.Factory;
using PRINOZO.VirtualFitting.Features.SelfCheck.Factory;
using PRINOZO.VirtualFitting.Features.Streaming.Factory;
using PRINOZO.VirtualFitting.Features.TargetMatchNotifier;
using PRINOZO.VirtualFitting.Features.Tinnitus.Factory;
using PRINOZO.VirtualFitting.Features.TouchToneOnDemand.Factory;
using PRINOZO.VirtualFitting.Features.UserControls.Factory;
using PRINOZO.VirtualFitting.Features.VolumeControl.Factory;

namespace PRINOZO.App.HearingAid.PC;

/// <summary>
/// The base class receives its factories only through the constructor argument, and this subclass
/// adds no overrides of its own.
/// </summary>
public class PCFeatureDiscoveryMechanism : FeatureDiscoveryMechanism
{
    /// <summary>
    /// The list is built during the base constructor call, so each new instance of this class gets
    /// its own freshly created factory objects and no factory instance is shared between two
    /// discovery mechanisms.
    /// </summary>
    public PCFeatureDiscoveryMechanism()
        : base(Manual(GetPcFeatureFactories())) { }

    /// <summary>
    /// This has to be static because a constructor initializer such as base(...) cannot reach
    /// instance members, since the object is not yet constructed when its arguments are evaluated.
    /// </summary>
    private static IReadOnlyList<FeatureFactory> GetPcFeatureFactories()
    {
        // Each call returns a new List typed as IReadOnlyList, so callers see it read-only. The
        // Tinnitus, UserControls and VolumeControl factories get hard-coded false arguments, so
        // changing any of them changes the behaviour for every PC discovery mechanism at once.
        return new List<FeatureFactory>
        {
            new AccessoriesFeatureFactory(),
            new AccessoriesLEAudioFeatureFactory(),
            new AcousticOptionsFeatureFactory(),
            new AdaptiveTuningFeatureFactory(),
            new AdvancedEnvironmentClassificationFeatureFactory(),
            new AudioInputFeatureFactory(),
            new CrosFeatureFactory(),
            new DataLogFeatureFactory(),
            new DirectionalityFeatureFactory(),
            new EmergencyManagementFeatureFactory(),
            new EnvironmentsFeatureFactory(),
            new ExpansionFeatureFactory(),
            new FeedbackCancellationFeatureFactory(),
            new FittingConfigurationFeatureFactory(),
            new FrequencyTranslationFeatureFactory(),
            new GainAcclimationFeatureFactory(),
            new MeasuredRealEarDataFeatureFactory(),
            new MecoFeatureFactory(),
            new MobileCatchAllFeatureFactory(),
            new MusicFeatureFactory(),
            new PatientInformationFeatureFactory(),
            new PostNapaIndicatorsFeatureFactory(),
            new PowerManagementFeatureFactory(),
            new PreNapaIndicatorsFeatureFactory(),
            new PresetEnabledFeatureFactory(),
            new PresetLinkingFeatureFactory(),
            new RemoteProgrammingFeatureFactory(),
            new SelfCheckFeatureFactory(),
            new StreamingFeatureFactory(),
            new TargetMatchNotifierFactory(),
            new TinnitusFeatureFactory(false, false),
            new TouchToneOnDemandFeatureFactory(),
            new UserControlsFeatureFactory(false, false),
            new VolumeControlFeatureFactory(false, false, false)
        };
    }
}
