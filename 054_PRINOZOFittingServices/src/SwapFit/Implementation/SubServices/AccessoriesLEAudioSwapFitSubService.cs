/*
 * Moves LE audio accessory settings onto this hearing aid during a swap fit. The source can have
 * the LE audio accessories feature or only the plain accessories feature. Microphone attenuation
 * levels are recomputed from acoustic options when EitherSideAcousticOptionsHaveChanged is set.
 * Otherwise they are mapped from the source's non-pairable accessory levels when the source lacks
 * LE audio, and copied one-for-one when it has it. Equalizer, auto start-stop, favorite-button and
 * sleep-monitor settings are copied only from an LE audio source. AccessoriesSwapFitSubService
 * performs the reverse mapping.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio.Rules;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.HearingAid;
using System;
using System.Collections.Generic;
using static PRINOZO.Fitting.Services.SwapFit.SwapFitExtensions;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;

public class AccessoriesLEAudioSwapFitSubService : SwapFitFeatureSubServiceBase
{
    [NeedsDependency]
    private readonly IAccessoriesLEAudioFeature _accessoriesFeature = null!;

    [NeedsDependency]
    private readonly IAcousticOptionsFeature _acousticOptionsFeature = null!;

    /// <summary>
    /// Optional, so it may be null; it is handed unchanged to the microphone-level rule together
    /// with this side's acoustic options.
    /// </summary>
    [NeedsBinauralDependency(Required = false)]
    private readonly IAcousticOptionsFeature? _acousticOptionsFeatureOtherSide;

    // binaural sync
    public bool EitherSideAcousticOptionsHaveChanged { get; set; }

    /// <summary>
    /// Overrides the base's null with the fitting-configuration and tinnitus sub-services as
    /// predecessor types.
    /// </summary>
    public override IReadOnlyList<Type> NeedsToRunAfter =>
    [
        typeof(FittingConfigurationSwapFitSubService),
        typeof(TinnitusSwapFitSubService)
    ];

    public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
    {
        IAccessoriesLEAudioFeature? sourceFeature = sourceVirtualHearingAid.GetComponent<IAccessoriesLEAudioFeature>();

        IAccessoriesFeature? sourceAccessoriesFeature = sourceVirtualHearingAid.GetComponent<IAccessoriesFeature>();

        // With neither feature on the source there is nothing to read, so the destination is left
        // unchanged.
        if (sourceFeature == null && sourceAccessoriesFeature == null)
        {
            return;
        }

        // Recomputing takes precedence over both copy paths. The unicast and broadcast levels get
        // the rule's result from both sides' acoustic options, and the remaining level is fixed at
        // Reduced whatever the source holds.
        if (EitherSideAcousticOptionsHaveChanged)
        {
            var micLevel = LEAudioAidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule.DetermineMicStreamingLevel(_acousticOptionsFeature,
                _acousticOptionsFeatureOtherSide);

            _accessoriesFeature.ZenrovioUnicastMicrophoneAttenuationLevelAdjustment.Position = micLevel;
            _accessoriesFeature.BroadcastMicrophoneAttenuationLevelAdjustment.Position = micLevel;
            _accessoriesFeature.OtherMicrophoneAttenuationLevelAdjustment.Position = MicrophoneLevel.Reduced;
        }
        // we are swapping from hearing devices (no accessories)
        else if (sourceFeature == null)
        {
            // Reached only when the source has the plain accessories feature, because the first
            // guard returned if both were null; that is what makes the ! on
            // sourceAccessoriesFeature hold. Unicast and broadcast both take the source's
            // streaming level, and the remaining level takes its phone-streaming level.
            _accessoriesFeature.ZenrovioUnicastMicrophoneAttenuationLevelAdjustment.SwapFromAdjustment(sourceAccessoriesFeature!.BleNonPairableAccessories.AidMicrophoneLevelDuringStreaming, false);
            _accessoriesFeature.BroadcastMicrophoneAttenuationLevelAdjustment.SwapFromAdjustment(sourceAccessoriesFeature!.BleNonPairableAccessories.AidMicrophoneLevelDuringStreaming, false); 
            _accessoriesFeature.OtherMicrophoneAttenuationLevelAdjustment.SwapFromAdjustment(sourceAccessoriesFeature!.BleNonPairableAccessories.AidMicrophoneLevelDuringPhoneStreaming, false); 
        }
        else
        {
            // Both aids have LE audio here, so each attenuation level is copied from its namesake.
            _accessoriesFeature.ZenrovioUnicastMicrophoneAttenuationLevelAdjustment.SwapFromAdjustment(sourceFeature.ZenrovioUnicastMicrophoneAttenuationLevelAdjustment, false);
            _accessoriesFeature.BroadcastMicrophoneAttenuationLevelAdjustment.SwapFromAdjustment(sourceFeature.BroadcastMicrophoneAttenuationLevelAdjustment, false);
            _accessoriesFeature.OtherMicrophoneAttenuationLevelAdjustment.SwapFromAdjustment(sourceFeature.OtherMicrophoneAttenuationLevelAdjustment, false);
        }


        // These settings have no counterpart in the plain accessories feature. A source without LE
        // audio therefore leaves them as they were on the destination, even though the microphone
        // levels above were set.
        if(sourceFeature != null)
        {
            _accessoriesFeature.PhoneStreamingEqualizerAdjustment.SwapFromAdjustment(sourceFeature.PhoneStreamingEqualizerAdjustment, false);
            _accessoriesFeature.OtherEqualizerAdjustment.SwapFromAdjustment(sourceFeature.OtherEqualizerAdjustment, false);
            _accessoriesFeature.BroadcastEqualizerAdjustment.SwapFromAdjustment(sourceFeature.BroadcastEqualizerAdjustment, false);
            _accessoriesFeature.TVStreamerEqualizerAdjustment.SwapFromAdjustment(sourceFeature.TVStreamerEqualizerAdjustment, false);
            _accessoriesFeature.ZenrovioUnicastEqualizerAdjustment.SwapFromAdjustment(sourceFeature.ZenrovioUnicastEqualizerAdjustment, false);
            _accessoriesFeature.BroadcastAutoStartStopAdjustment.SwapFromAdjustment(sourceFeature.BroadcastAutoStartStopAdjustment, false);
            _accessoriesFeature.FavoriteButtonActionAdjustment.SwapFromAdjustment(sourceFeature.FavoriteButtonActionAdjustment, false);

            // The sleep-monitor adjustment is optional on both aids; it is copied only when both
            // have it and is skipped silently otherwise.
            if (_accessoriesFeature.SleepMonitorMicReductionAdjustment != null && sourceFeature.SleepMonitorMicReductionAdjustment != null)
            {
                _accessoriesFeature.SleepMonitorMicReductionAdjustment.SwapFromAdjustment(sourceFeature.SleepMonitorMicReductionAdjustment, false);
            }
        }
    }
}
