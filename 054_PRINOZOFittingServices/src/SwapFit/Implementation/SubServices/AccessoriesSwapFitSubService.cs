/*
 * Carries accessory settings into this aid's non-pairable BLE accessory sub-feature during a swap
 * fit. The source's plain accessories feature is used when present; only when it is absent is the
 * LE audio accessories feature read, through SwapFromLEAudioAccessories. Streaming microphone
 * levels are copied from the source, or recomputed through the acoustic-options rule. Recomputing
 * happens when EitherSideAcousticOptionsHaveChanged is set, or when this aid supports a level the
 * source lacks and differs from the other side. GetMicrophoneLevel is a standalone helper that
 * picks a level from both sides' presets and earbud types.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.HearingAid;
using System;
using System.Collections.Generic;
using static PRINOZO.Fitting.Services.SwapFit.SwapFitExtensions;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;

public class AccessoriesSwapFitSubService : SwapFitFeatureSubServiceBase
{
    [NeedsDependency]
    private readonly IAccessoriesFeature _accessoriesFeature = null!;

    /// <summary>
    /// Optional; only its non-pairable sub-feature is read, to compare microphone positions with
    /// the other side.
    /// </summary>
    [NeedsBinauralDependency(Required = false)]
    private readonly IAccessoriesFeature? _accessoriesFeatureOtherSide;

    [NeedsDependency]
    private readonly IAcousticOptionsFeature _acousticOptionsFeature = null!;

    /// <summary>
    /// Optional and may be null; it is passed as is to the microphone-level rule.
    /// </summary>
    [NeedsBinauralDependency(Required = false)]
    private readonly IAcousticOptionsFeature? _acousticOptionsFeatureOtherSide;

    // binaural sync
    public bool EitherSideAcousticOptionsHaveChanged { get; set; }

    public override IReadOnlyList<Type> NeedsToRunAfter => new[]
    {
        typeof(FittingConfigurationSwapFitSubService),
        typeof(TinnitusSwapFitSubService)
    };

    /// <summary>
    /// All the work happens in SwapFitBleNonPairableAccessories; isDuringReceiverChange is not
    /// consulted.
    /// </summary>
    public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
    {
        SwapFitBleNonPairableAccessories(sourceVirtualHearingAid);
    }

    /// <summary>
    /// Recomputes the level when acoustic options changed or the two sides differ: Off if either
    /// earbud is an open dome, Reduced otherwise. In every other case the current level is kept. A
    /// null current level always counts as differing, so the current level is returned only when it
    /// is non-null; a null other level counts as agreeing. Example: not changed, current Reduced,
    /// other Off: the sides differ and neither earbud is an open dome, so Reduced is returned.
    /// </summary>
    public static MicrophoneLevel GetMicrophoneLevel(bool acousticOptionsChanged, MicrophoneLevel currentMicrophoneLevel, MicrophoneLevel otherMicrophoneLevel,
        Earbud earbudPosition, Earbud otherEarbudPosition)
    {
        bool presetsAreTheSame = currentMicrophoneLevel != null && (otherMicrophoneLevel == null || currentMicrophoneLevel == otherMicrophoneLevel);

        if (acousticOptionsChanged || !presetsAreTheSame)
        {
            // The property pattern fails on a null earbud, so a missing earbud position is treated
            // like one that is not an open dome.
            return earbudPosition is { IsOpenDome: true } ? MicrophoneLevel.Off :
                otherEarbudPosition is { IsOpenDome: true } ? MicrophoneLevel.Off : MicrophoneLevel.Reduced;
        }

        return currentMicrophoneLevel;
    }

    private void SwapFitBleNonPairableAccessories(IVirtualHearingAid sourceVha)
    {
        IAccessoriesFeature? sourceFeature = sourceVha.GetComponent<IAccessoriesFeature>();

        IAccessoriesLEAudioFeature? sourceLEAudioFeature = sourceVha.GetComponent<IAccessoriesLEAudioFeature>();

        IBleNonPairableAccessoriesSubFeature? destinationBleNonPairableSubFeature = _accessoriesFeature.BleNonPairableAccessories;

        IBleAccessoriesSubFeature? destinationBleSubFeature = _accessoriesFeature.BleAccessories;

        // Without a non-pairable sub-feature on this aid there is no target, so neither source
        // feature is examined.
        if (destinationBleNonPairableSubFeature == null)
        {
            return;
        }

        if (sourceFeature == null && sourceLEAudioFeature == null)
        {
            return;
        }

        // Null when there is no other-side feature or it lacks the sub-feature; the position
        // comparisons below then see null.
        IBleNonPairableAccessoriesSubFeature? otherSideBleNonPairableFeature = _accessoriesFeatureOtherSide?.BleNonPairableAccessories;

        // The plain accessories feature wins when the source has both; the LE audio path runs only
        // when the plain feature is absent.
        if (sourceFeature != null)
        {
            var sourceBleNonPairableSubFeature = sourceFeature.BleNonPairableAccessories;
            var sourceBleSubFeature = sourceFeature.BleAccessories;

            // A plain source without the non-pairable sub-feature ends the swap here, with no
            // fallback to the LE audio feature even if the source also has it.
            if (sourceBleNonPairableSubFeature == null)
            {
                return;
            }

            destinationBleNonPairableSubFeature.FavoriteButtonAction.SwapFromAdjustment(sourceBleNonPairableSubFeature.FavoriteButtonAction, false);

            // Copied unconditionally, unlike the two levels below, which an acoustic-option change
            // can override.
            destinationBleNonPairableSubFeature.AidMicrophoneLevelDuringNuanceStreaming.SwapFromAdjustment(sourceBleNonPairableSubFeature.AidMicrophoneLevelDuringNuanceStreaming,
                false);

            // With changed acoustic options the phone-streaming level is reset to Reduced and the
            // streaming level comes from the rule; neither is copied from the source.
            if (EitherSideAcousticOptionsHaveChanged)
            {
                if (destinationBleNonPairableSubFeature.AidMicrophoneLevelDuringPhoneStreaming != null)
                {
                    destinationBleNonPairableSubFeature.AidMicrophoneLevelDuringPhoneStreaming.Position = MicrophoneLevel.Reduced;
                }

                var micLevel = AidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule.DetermineMicStreamingLevel(_acousticOptionsFeature,
                    _acousticOptionsFeatureOtherSide);

                destinationBleNonPairableSubFeature.AidMicrophoneLevelDuringStreaming.Position = micLevel;
            }
            else
            {
                // Recomputes only when this aid supports a phone-streaming mic level, the source
                // does not, and this side's position differs from the other side's. Example:
                // destination at Reduced, other side at Off, source without the adjustment, so the
                // rule decides. If the other side is absent its position reads as null, so any
                // non-null destination position counts as different.
                if (destinationBleNonPairableSubFeature.AidMicrophoneLevelDuringPhoneStreaming != null && 
                    sourceBleNonPairableSubFeature.AidMicrophoneLevelDuringPhoneStreaming == null &&
                    destinationBleNonPairableSubFeature.AidMicrophoneLevelDuringPhoneStreaming.Position != otherSideBleNonPairableFeature?.AidMicrophoneLevelDuringPhoneStreaming.Position)
                {
                    // BNP accessory doesn't support mic streaming but ear bud do. Hence set the calculated value
                    var micLevel = AidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule.DetermineMicStreamingLevel(_acousticOptionsFeature,
                        _acousticOptionsFeatureOtherSide);

                    destinationBleNonPairableSubFeature.AidMicrophoneLevelDuringPhoneStreaming.Position = micLevel;
                }
                else
                {
                    destinationBleNonPairableSubFeature.AidMicrophoneLevelDuringPhoneStreaming.SwapFromAdjustment(
                        sourceBleNonPairableSubFeature.AidMicrophoneLevelDuringPhoneStreaming, false);
                }

                // Applies the same three-part test to the general streaming level, so each of the
                // two levels is decided on its own.
                if (destinationBleNonPairableSubFeature.AidMicrophoneLevelDuringStreaming != null && 
                    sourceBleNonPairableSubFeature.AidMicrophoneLevelDuringStreaming == null &&
                    destinationBleNonPairableSubFeature.AidMicrophoneLevelDuringStreaming.Position != otherSideBleNonPairableFeature?.AidMicrophoneLevelDuringStreaming.Position)
                {
                    // BNP accessory doesn't support mic streaming but ear bud do. Hence set the calculated value
                    var micLevel = AidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule.DetermineMicStreamingLevel(_acousticOptionsFeature,
                        _acousticOptionsFeatureOtherSide);

                    destinationBleNonPairableSubFeature.AidMicrophoneLevelDuringStreaming.Position = micLevel;
                }
                else
                {
                    destinationBleNonPairableSubFeature.AidMicrophoneLevelDuringStreaming.SwapFromAdjustment(sourceBleNonPairableSubFeature.AidMicrophoneLevelDuringStreaming, false);
                }
            }

            SwapNonMicrophoneLevelSettings(sourceBleSubFeature, destinationBleSubFeature);
        }
        else
        {
            SwapFromLEAudioAccessories(destinationBleNonPairableSubFeature, sourceLEAudioFeature!, destinationBleSubFeature);
        }
    }

    private static void SwapNonMicrophoneLevelSettings(IBleAccessoriesSubFeature? subFeatureSource, IBleAccessoriesSubFeature? subFeatureDest)
    {
    }

    /// <summary>
    /// Maps LE audio adjustments onto their non-pairable counterparts. Favorite button goes to
    /// favorite button, unicast attenuation to the level set before the branch, broadcast
    /// attenuation to the streaming level, and the remaining attenuation to the phone-streaming
    /// level. AccessoriesLEAudioSwapFitSubService maps the same pairs in the opposite direction.
    /// </summary>
    private void SwapFromLEAudioAccessories(IBleNonPairableAccessoriesSubFeature bleNonPairableAccessoriesDest, IAccessoriesLEAudioFeature sourceLEAudioFeature,
        IBleAccessoriesSubFeature? subFeatureDest)
    {
        bleNonPairableAccessoriesDest.FavoriteButtonAction.SwapFromAdjustment(sourceLEAudioFeature.FavoriteButtonActionAdjustment, false);

        bleNonPairableAccessoriesDest.AidMicrophoneLevelDuringNuanceStreaming.SwapFromAdjustment(sourceLEAudioFeature.ZenrovioUnicastMicrophoneAttenuationLevelAdjustment, false);

        // As in the plain path, changed acoustic options override the source: the streaming level
        // comes from the rule and phone streaming is fixed at Reduced.
        if (EitherSideAcousticOptionsHaveChanged)
        {
            var micLevel = AidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule.DetermineMicStreamingLevel(_acousticOptionsFeature, _acousticOptionsFeatureOtherSide);
            bleNonPairableAccessoriesDest.AidMicrophoneLevelDuringStreaming.Position = micLevel;
            bleNonPairableAccessoriesDest.AidMicrophoneLevelDuringPhoneStreaming.Position = MicrophoneLevel.Reduced;
        }
        else
        {
            bleNonPairableAccessoriesDest.AidMicrophoneLevelDuringStreaming.SwapFromAdjustment(sourceLEAudioFeature.BroadcastMicrophoneAttenuationLevelAdjustment, false);
            bleNonPairableAccessoriesDest.AidMicrophoneLevelDuringPhoneStreaming.SwapFromAdjustment(sourceLEAudioFeature.OtherMicrophoneAttenuationLevelAdjustment, false);
        }
    }
}
