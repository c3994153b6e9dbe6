/*
 * Narrows which environment choices the phone-support mediator shows. Streaming-offset and
 * telephone-offset positions are shown only under conditions read from the current positions of
 * both ears and from the side's parent preset. Every other position, and any side whose adjustment
 * is not a PresetEnvironmentAdjustment, falls through to the base visibility rule.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.AdjustmentBinding;

public class PhoneSupportFilteredPresetOptionAdjustmentMediator : PhoneSupportPresetOptionAdjustmentMediator
{
    public PhoneSupportFilteredPresetOptionAdjustmentMediator(
        Func<bool> applyChangesBinaurally,
        IReadOnlyPair<IFittingInstrument> fittingInstruments,
        Pair<AdjustmentInfo<EnvironmentName>> mediatedAdjustmentInfos,
        Pair<int?> parentMemoryIndexes,
        IEventTransactionManager eventTransactionManager,
        IServiceProvider serviceProvider,
        CancelPositionChangeFunc<EnvironmentName> cancelPositionChangeFunc = null)
        : base(applyChangesBinaurally, fittingInstruments, mediatedAdjustmentInfos, parentMemoryIndexes, eventTransactionManager, serviceProvider, cancelPositionChangeFunc)
    {
    }

    public override bool IsChoiceVisible(FittingSide side, EnvironmentName position)
    {
        // The as-cast yields null for any other adjustment type, which skips the filtering and
        // uses the base rule.
        PresetEnvironmentAdjustment presetAdjustment = OptionAdjustments[side] as PresetEnvironmentAdjustment;
        if (presetAdjustment != null)
        {
            //See if we are to filter the position.
            if (position.EnvironmentType == EnvironmentType.ReceiveStreamingOffsets ||
                position.EnvironmentType == EnvironmentType.TelephoneOffsets)
            {
                if (OptionAdjustments.NonDefaultSide == FittingSide.Binaural)
                {
                    IAdjustment<EnvironmentName> otherEnvSetting = OptionAdjustments[side.OtherSide()];
                    if (position.EnvironmentType == EnvironmentType.ReceiveStreamingOffsets)
                    {
                        int? preset = ParentPresetIndexes[side];
                        // A missing parent preset index, audio-input preset or streaming-mode
                        // setting each gives null, which fails both comparisons below and hides
                        // the choice.
                        PhoneStreamingMode? phoneStreamType = ((preset == null) ? null : PresetUtils.GetAudioInputFeaturePreset(FittingInstruments[side].VirtualHearingAid, preset.Value)?.Ear2EarPhoneStreamingMode?.Position);
                        // Shown only when the opposite ear currently sits in a Mic-type
                        // environment and this side's preset streams with the receiver microphone
                        // either on or off.
                        return otherEnvSetting.Position.EnvironmentType == EnvironmentType.Mic && (phoneStreamType == PhoneStreamingMode.ReceiverMicrophoneOn || phoneStreamType == PhoneStreamingMode.ReceiverMicrophoneOff);
                    }
                    // A telephone-offset choice stays listed only while this side is already in a
                    // telephone-offset environment.
                    return presetAdjustment.Position.EnvironmentType == EnvironmentType.TelephoneOffsets;
                }
                // Outside the binaural case an offset choice is listed only if it equals the
                // side's current position, so at most that one appears.
                return position == presetAdjustment.Position;
            }
        }
        return base.IsChoiceVisible(side, position);
    }
}
