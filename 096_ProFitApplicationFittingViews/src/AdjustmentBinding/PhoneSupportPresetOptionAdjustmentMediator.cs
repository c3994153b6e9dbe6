/*
 * Coordinates environment selection for phone support across both ears, driven by three nullable
 * side properties that callers set before a selection. When one is set, a selection writes a
 * paired result inside one event transaction, such as the chosen environment on one ear and a
 * fixed offset or receive-streaming environment on the other, and then all three are cleared. When
 * none is set, the ordinary cancellation check and LowestLevelSetSelected run. GetPositionChange
 * builds before-and-after texts from the same pairing, and CreateBinauralEventTransaction widens
 * the transaction to both ears while a phone-support submenu side is set.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.AdjustmentBinding;

public class PhoneSupportPresetOptionAdjustmentMediator : PresetEnvironmentOptionAdjustmentMediatorBase, ISessionNotesPositionChangeProvider<EnvironmentName>
{
    /// <summary>
    /// While set, the next selection puts this ear on NormalOffsetMinus40db and the other ear on
    /// the chosen environment, and the transaction covers both ears.
    /// </summary>
    internal FittingSide? PhoneSupportSubMenu_PhoneOffsetSide { get; set; } = null;

    /// <summary>
    /// While set, this ear takes the chosen environment and the opposite ear takes a
    /// receive-streaming environment derived from it.
    /// </summary>
    internal FittingSide? PhoneSupportSubMenu_StreamTransmitterSide { get; set; } = null;

    /// <summary>
    /// While set, only this ear changes, and the transaction is not widened to Binaural.
    /// </summary>
    internal FittingSide? PhoneOffsetSubMenu_PhoneOffsetSide { get; set; } = null;

    public PhoneSupportPresetOptionAdjustmentMediator(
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

    internal override IDisposable CreateBinauralEventTransaction(EnvironmentName position, FittingSide side, string undoTextOverride = null, Guid? undoSynchronizationIdOverride = null)
    {
        // Only the two PhoneSupportSubMenu properties force Binaural here; otherwise the
        // initiating side is kept.
        var initSide = (PhoneSupportSubMenu_PhoneOffsetSide is not null || PhoneSupportSubMenu_StreamTransmitterSide is not null) ? FittingSide.Binaural : side;
        IEventTransactionContext eventContext = SessionNotesEventTransactionContextFactory.CreateEventTransactionContext(
            SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.EnvironmentChange, ParentPresetIndexes.ViewFrom(initSide).FirstOrDefault().Value),
            OptionAdjustments.ViewFrom(initSide),
            position,
            initSide,
            undoTextOverride ?? UITranslator.GetString(ProFitStringKeys.Adjustments_Environment),
            this,
            undoSynchronizationIdOverride);

        return _eventTransactionManager.CreateBinauralEventTransaction(eventContext);
    }

    public (string localNameAdjustment, string adjustment) GetPositionChange(EnvironmentName position, Side side, bool normalized)
    {
        // Sides arrive as the Side type, so the FittingSide properties are converted with
        // ToPrinozo before comparing. On the phone-offset ear the new text is
        // NormalOffsetMinus40db, mirroring SetEnvironmentForPhoneSupport.
        if (PhoneSupportSubMenu_PhoneOffsetSide.HasValue)
        {
            if (PhoneSupportSubMenu_PhoneOffsetSide.Value.ToPrinozo() == side)
            {
                var presetAdjustment = OptionAdjustments[PhoneSupportSubMenu_PhoneOffsetSide.Value] as PresetEnvironmentAdjustment;
                EnvironmentName normalOffsetMinus40db = EnvironmentName.NormalOffsetMinus40db;

                return (
                    getText(presetAdjustment, presetAdjustment!.Position),
                    getText(presetAdjustment, normalOffsetMinus40db)
                );
            }
        }

        // When side is the receiver, the ear opposite the transmitter, the new text is the
        // receive-streaming environment chosen by the same telecoil test used when writing.
        if (PhoneSupportSubMenu_StreamTransmitterSide.HasValue)
        {
            if (PhoneSupportSubMenu_StreamTransmitterSide.Value.ToPrinozo().OtherSide() == side)
            {
                var presetAdjustment = OptionAdjustments[PhoneSupportSubMenu_StreamTransmitterSide.Value.ToPrinozo().OtherSide()] as PresetEnvironmentAdjustment;
                var receiveStreamingEnv = position.IsTelecoilWithoutLoopEnvironment ? EnvironmentName.ReceiveStreamingFromNonAcoustic : EnvironmentName.ReceiveStreamingFromAcoustic;

                return (
                    getText(presetAdjustment, presetAdjustment!.Position),
                    getText(presetAdjustment, receiveStreamingEnv)
                );
            }
        }

        // The transmitter ear keeps the requested position but is described with the sender-side
        // streaming flag.
        if (PhoneSupportSubMenu_StreamTransmitterSide.HasValue &&
            PhoneSupportSubMenu_StreamTransmitterSide.Value.ToPrinozo() == side)
        {
            var selectedVal = OptionAdjustments[side] as PresetEnvironmentAdjustment;
            return (
                getText(selectedVal, selectedVal!.Position, true),
                getText(selectedVal, position, true)
            );
        }

        {
            // Remaining cases, including the ear opposite a phone-offset side, compare the current
            // position with the requested one.
            var selectedVal = OptionAdjustments[side] as PresetEnvironmentAdjustment;
            return (
                getText(selectedVal, selectedVal!.Position),
                getText(selectedVal, position)
            );
        }

        // Reads text from the RealAdjustment behind a PresetEnvironmentAdjustment, else from the
        // adjustment itself, returning the normalized form when normalized is true.
        string getText(IAdjustment<EnvironmentName> adjustment, EnvironmentName environment, bool isSenderSideStreaming = false)
        {
            var presetAdjustment = adjustment as PresetEnvironmentAdjustment;

            (string Position, string MorePosition) = PresetUtils.GetLocalizedAndNormalizedEnvironmentPosition(
                presetAdjustment is not null ? presetAdjustment.RealAdjustment : adjustment, environment, isSenderSideStreaming);

            return normalized ? MorePosition : Position;
        }
    }

    protected override void SetSelectedEnvironment(FittingSide initiatedSide, EnvironmentName position)
    {
        IEventTransactionContext eventContext = CreateEventTransactionContext(initiatedSide, position);
        // The using declaration keeps the transaction open until the method returns, so writes to
        // both ears fall inside it.
        using var eventTransaction = _eventTransactionManager.CreateBinauralEventTransaction(eventContext);

        // All three properties are cleared even when a cancellation check stops the write, so each
        // setting lasts for one selection only.
        if (PhoneOffsetSubMenu_PhoneOffsetSide.HasValue ||
            PhoneSupportSubMenu_PhoneOffsetSide.HasValue ||
            PhoneSupportSubMenu_StreamTransmitterSide.HasValue)
        {
            SetEnvironmentForPhoneSupport(position);
            PhoneOffsetSubMenu_PhoneOffsetSide = null;
            PhoneSupportSubMenu_PhoneOffsetSide = null;
            PhoneSupportSubMenu_StreamTransmitterSide = null;
        }
        else if (!SelectionCancellationCheck(initiatedSide, position))
            LowestLevelSetSelected(initiatedSide, position);
    }

    private void SetEnvironmentForPhoneSupport(EnvironmentName position)
    {
        // Branches are tried in this order, so if several properties are set only the first
        // applies.
        if (PhoneSupportSubMenu_PhoneOffsetSide.HasValue)
        { 
            FittingSide phoneOffsetSide = PhoneSupportSubMenu_PhoneOffsetSide.Value;
            FittingSide otherPhoneOffsetSide = PhoneSupportSubMenu_PhoneOffsetSide.Value.OtherSide();
            var adjustment = OptionAdjustments[otherPhoneOffsetSide] as PresetEnvironmentAdjustment;
            EnvironmentName phoneOffsetPosition = position;
            var adjustment2 = OptionAdjustments[phoneOffsetSide] as PresetEnvironmentAdjustment;
            EnvironmentName normalOffsetMinus40db = EnvironmentName.NormalOffsetMinus40db;

            // Both ears are checked before either is written, so cancelling either leaves both
            // unchanged. Example: with Left as the phone-offset side, Right takes the chosen
            // environment and Left takes NormalOffsetMinus40db.
            if (SelectionCancellationCheck(phoneOffsetSide, normalOffsetMinus40db))
                return;
            if (SelectionCancellationCheck(otherPhoneOffsetSide, phoneOffsetPosition))
                return;

            adjustment!.Position = phoneOffsetPosition;
            adjustment2!.Position = normalOffsetMinus40db;
        }
        else if (PhoneSupportSubMenu_StreamTransmitterSide.HasValue)
        {
            FittingSide streamTransmitterSide = PhoneSupportSubMenu_StreamTransmitterSide.Value;
            FittingSide streamReceiverSide = PhoneSupportSubMenu_StreamTransmitterSide.Value.OtherSide();
            var adjustment = OptionAdjustments[streamTransmitterSide] as PresetEnvironmentAdjustment;
            EnvironmentName streamTransmitterPosition = position;
            var adjustment2 = OptionAdjustments[streamReceiverSide] as PresetEnvironmentAdjustment;
            // A telecoil-without-loop choice puts the receiver on ReceiveStreamingFromNonAcoustic;
            // any other choice puts it on ReceiveStreamingFromAcoustic.
            EnvironmentName receiveStreamingEnv = position.IsTelecoilWithoutLoopEnvironment ? EnvironmentName.ReceiveStreamingFromNonAcoustic : EnvironmentName.ReceiveStreamingFromAcoustic;

            // Receiver, then transmitter, are checked before any write, so a cancellation on
            // either leaves both ears as they were.
            if (SelectionCancellationCheck(streamReceiverSide, receiveStreamingEnv))
                return;
            if (SelectionCancellationCheck(streamTransmitterSide, streamTransmitterPosition))
                return;

            adjustment!.Position = streamTransmitterPosition;
            adjustment2!.Position = receiveStreamingEnv;
        }
        else if (PhoneOffsetSubMenu_PhoneOffsetSide.HasValue)
        {
            FittingSide phoneOffsetSide = PhoneOffsetSubMenu_PhoneOffsetSide.Value;
            var presetAdjustment = OptionAdjustments[phoneOffsetSide] as PresetEnvironmentAdjustment;
            // The phone-offset submenu changes only its own ear.
            if (SelectionCancellationCheck(phoneOffsetSide, position))
                return;
            presetAdjustment!.Position = position;
        }
    }
}
