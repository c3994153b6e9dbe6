/*
 * Runs the acoustic options panel for a left and right hearing instrument. It builds the
 * adjustment rows, keeps them refreshed, shows receiver mismatch warnings and carries out receiver
 * changes. The constructor creates one shared AdjustmentModels and two per-side device
 * controllers, and their refresh events all feed into RefreshAdjustmentViewModels. SetActive
 * subscribes to the receiver change manager's resistive ID events and replays its latest state,
 * while SetInActive and Dispose unsubscribe. PerformReceiverChangeOnApplicableSides picks sides by
 * their UpdatingState, mutes them, updates them, reloads the adjustments, commits the sides that
 * succeeded and then unmutes.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Binaural.HearingAid;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services;
using PRINOZO.Fitting.Services.ReceiverChange;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.MVC;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Data;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static ProFitStringEnums.ProFitStringKeys;
using Receiver = PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType;

namespace ProFit.Application.FittingViews.AcousticOptions;

/// <summary>
/// Owns the shared adjustment models and both device controllers, and adds event handlers to them,
/// so Dispose must run to detach those handlers.
/// </summary>
public class AcousticOptionsController : IDisposable
{
    /// <summary>
    /// Used in this class only to read FittingDataManager.SupportedSide when deciding on the
    /// monaural mic-to-standard-cable warning.
    /// </summary>
    private readonly IFittingViewModelContext _context;
    /// <summary>
    /// Captured once in the constructor and used as the source of resistive ID state events and of
    /// LatestState, which SetActive replays.
    /// </summary>
    private readonly BinauralReceiverChangeManager _ricReceiverInfo;

    public AcousticOptionsPanelViewModel ViewModel { get; set; }
    public AcousticOptionsDeviceController LeftDeviceController { get; set; }
    public AcousticOptionsDeviceController RightDeviceController { get; set; }
    public AdjustmentViewModels AdjustmentModels { get; set; }

    public AcousticOptionsController(
        IFittingViewModelContext context,
        AcousticOptionsPanelViewModel viewModel)
    {
        _context = context;
        ViewModel = viewModel;
        _ricReceiverInfo = context.FittingDataManager.BinauralReceiverChangeManager;
        // Created before the device controllers because both receive this same instance, so one
        // refresh or reload acts on the adjustments for both sides.
        AdjustmentModels = new AdjustmentViewModels(context);
        AdjustmentModels.OnRefreshAdjustmentViewModels += RefreshAdjustmentViewModels;
        LeftDeviceController =
            new AcousticOptionsDeviceController(AdjustmentModels, context.LeftInstrument, viewModel.LeftDevice);
        RightDeviceController =
            new AcousticOptionsDeviceController(AdjustmentModels, context.RightInstrument, viewModel.RightDevice);

        // Any adjustment change on either side refreshes the whole panel, including the other
        // side's controller.
        LeftDeviceController.AdjustmentChanged += RefreshAdjustmentViewModels;
        RightDeviceController.AdjustmentChanged += RefreshAdjustmentViewModels;

        // A missing CloudFitting counts as a local fitting; a remote fitting makes every editable
        // row below read-only.
        bool isRemote = context.CloudFitting?.IsRemoteFitting ?? false;
        viewModel.IsRemoteFitting = isRemote;

        // Adjustment settings
        if (viewModel.LeftDevice.ReceiverType != null 
            || viewModel.RightDevice.ReceiverType != null)
        {
            // Each row is added only when at least one side has a value, so a row can hold a null
            // for one side. The receiver type and matrix rows are always read-only and mirrorable,
            // while the rows after them are not mirrorable and are read-only only when the fitting
            // is remote.
            viewModel.AddSetting(new AdjustmentSetting(
                viewModel.LeftDevice.ReceiverType,
                viewModel.RightDevice.ReceiverType, 
                isMirrorable: true)
            {
                Label = UITranslator.GetString(AcousticOptionsPanelRicReceiverLabel),
                ToolTip = string.Empty,
                PartName = nameof(AcousticOptionsDeviceViewModel.ReceiverType),
                ReadOnly = true
            });
        }
        
        if (viewModel.LeftDevice.ReceiverMatrix != null 
            || viewModel.RightDevice.ReceiverMatrix != null)
        {
            viewModel.AddSetting(new AdjustmentSetting(
                viewModel.LeftDevice.ReceiverMatrix,
                viewModel.RightDevice.ReceiverMatrix, 
                isMirrorable: true)
            {
                Label = UITranslator.GetString(AcousticOptionsPanelRicReceiverMatrix),
                ToolTip = string.Empty,
                PartName = "Matrix",
                ReadOnly = true
            });
        }

        if (viewModel.LeftDevice.BTEConnector != null 
            || viewModel.RightDevice.BTEConnector != null)
        {
            viewModel.AddSetting(new AdjustmentSetting(
                viewModel.LeftDevice.BTEConnector,
                viewModel.RightDevice.BTEConnector, 
                isMirrorable: false)
            {
                Label = UITranslator.GetString(AcousticOptionsPanelDeviceHousingTypeLabel),
                ToolTip = UITranslator.GetString(AcousticOptionsPanelDeviceHousingTypeTooltip),
                PartName = "Connector",
				ReadOnly = isRemote,
            });
        }

        if (viewModel.LeftDevice.TubeSize != null 
            || viewModel.RightDevice.TubeSize != null)
        {
            viewModel.AddSetting(new AdjustmentSetting(
                viewModel.LeftDevice.TubeSize,
                viewModel.RightDevice.TubeSize,
                isMirrorable: false)
            {
                Label = UITranslator.GetString(AcousticOptionsPanelRicTubeSizeLabel),
                ToolTip = UITranslator.GetString(AcousticOptionsPanelRicTubeSizeToolTip),
                PartName = nameof(AcousticOptionsDeviceViewModel.TubeSize),
                ReadOnly = isRemote,
            });
        }

        if (viewModel.LeftDevice.Earpiece != null 
            || viewModel.RightDevice.Earpiece != null)
        {
            viewModel.AddSetting(new AdjustmentSetting(
                viewModel.LeftDevice.Earpiece,
                viewModel.RightDevice.Earpiece,
                isMirrorable: false)
            {
                Label = UITranslator.GetString(AcousticOptionsPanelErType),
                ToolTip = UITranslator.GetString(AcousticOptionsPanelErTypeToolTip),
                PartName = nameof(AcousticOptionsDeviceViewModel.Earpiece),
                ReadOnly = isRemote,
            });
        }

        if (viewModel.LeftDevice.Earbud != null 
            || viewModel.RightDevice.Earbud != null)
        {
            viewModel.AddSetting(new AdjustmentSetting(
                viewModel.LeftDevice.Earbud,
                viewModel.RightDevice.Earbud,
                isMirrorable: false)
            {
                Label = UITranslator.GetString(AcousticOptionsPanelOpenDomeType),
                ToolTip = UITranslator.GetString(AcousticOptionsPanelOpenDomeTypeToolTip),
                PartName = nameof(AcousticOptionsDeviceViewModel.Earbud),
                ReadOnly = isRemote,
            });
        }

        if (viewModel.LeftDevice.ModelingVent != null 
            || viewModel.RightDevice.ModelingVent != null)
        {
            viewModel.AddSetting(new AdjustmentSetting(
                viewModel.LeftDevice.ModelingVent,
                viewModel.RightDevice.ModelingVent,
                isMirrorable: false)
            {
                Label = UITranslator.GetString(AcousticOptionsPanelRicModelingVentLabel),
                ToolTip = UITranslator.GetString(AcousticOptionsPanelRicModelingVentToolTip),
                PartName = nameof(AcousticOptionsDeviceViewModel.ModelingVent),
				ReadOnly = isRemote,
			});
        }

        // If the side has no virtual hearing aid or no fitting configuration feature, the
        // null-conditional chain yields null instead of throwing.
        bool? leftBestFitPro = context.LeftInstrument.VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>()?.IsChangedByBestFitPro;
        bool? rightBestFitPro = context.RightInstrument.VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>()?.IsChangedByBestFitPro;

        // A null side does not block the flag; only an explicit false does. For example, left true
        // and right null gives true, while left false and right true gives false.
        viewModel.IsChangedByBestFitPro = leftBestFitPro is not false &&
                                          rightBestFitPro is not false;
    }

    /// <summary>
    /// Detaches the refresh handlers added in the constructor and the ResistiveIdStateChange
    /// handler added in SetActive.
    /// </summary>
    public void Dispose()
    {
        _ricReceiverInfo.ResistiveIdStateChange -= RicReceiverInfo_ResistiveIdStateChange;
        AdjustmentModels.OnRefreshAdjustmentViewModels -= RefreshAdjustmentViewModels;
        LeftDeviceController.AdjustmentChanged -= RefreshAdjustmentViewModels;
        RightDeviceController.AdjustmentChanged -= RefreshAdjustmentViewModels;
    }

    /// <summary>
    /// Adapter that lets the event subscriptions share the parameterless refresh.
    /// </summary>
    private void RefreshAdjustmentViewModels(object sender, EventArgs e)
    {
        RefreshAdjustmentViewModels();
    }

    /// <summary>
    /// Refreshes only the shared parts that at least one side has, which mirrors the constructor's
    /// row conditions, except that the matrix check uses DeviceMatrix. The per-side controllers
    /// refresh last, after the shared models are up to date.
    /// </summary>
    public void RefreshAdjustmentViewModels()
    {
        if (ViewModel.LeftDevice.BTEConnector != null ||
            ViewModel.RightDevice.BTEConnector != null)
        {
            AdjustmentModels.RefreshBTEConnector();
        }

        if (ViewModel.LeftDevice.TubeSize != null ||
            ViewModel.RightDevice.TubeSize != null)
        {
            AdjustmentModels.RefreshTubeSize();
        }

        if (ViewModel.LeftDevice.DeviceMatrix != null ||
            ViewModel.RightDevice.DeviceMatrix != null)
        {
            AdjustmentModels.RefreshMatrix();
        }

        if (ViewModel.LeftDevice.Earbud != null ||
            ViewModel.RightDevice.Earbud != null)
        {
            AdjustmentModels.RefreshEarbud();
        }

        if (ViewModel.LeftDevice.Earpiece != null ||
            ViewModel.RightDevice.Earpiece != null)
        {
            AdjustmentModels.RefreshEarpiece();
        }

        if (ViewModel.LeftDevice.ModelingVent != null ||
            ViewModel.RightDevice.ModelingVent != null)
        {
            AdjustmentModels.RefreshModelingVent();
        }

        if (ViewModel.LeftDevice.ReceiverType != null ||
            ViewModel.RightDevice.ReceiverType != null)
        {
            AdjustmentModels.RefreshRicReceiverType();
        }

        LeftDeviceController.RefreshAdjustmentViewModels();
        RightDeviceController.RefreshAdjustmentViewModels();
    }

    /// <summary>
    ///     Use the resistive ID state to refresh the binaural receiver warnings.
    /// </summary>
    /// <param name="state"><see cref="BinauralReceiverChangeState"/> value to refresh with</param>
    public void RefreshBinauralReceiverWarnings(BinauralReceiverChangeState state)
    {
        // Local method to refresh the cable mismatch text for a receiver, if applicable.
        string GetCableMismatchText(Side side)
        {
            // Builds the mismatch message for one side from that side's installed receiver type
            // only.
            var sideString = GetSideString(side);
            var currentSide = state.InstalledReceiverTypes[side];
            // The installed type is compared as a string, and a null installed type never matches.
            // So StockWithMic selects the cable-type message, and any other value, null included,
            // selects the mic-type message.
            var correctSideString = (currentSide?.ToString() == (string)Receiver.StockWithMic
                ? OptionsPanelRicReceiverMismatchCableType
                : OptionsPanelRicReceiverMismatchMicType);
            return UITranslator.GetFormattedString(correctSideString, sideString);
        }

        // If the resistive ID check has not finished or is still in progress...
        // or the receiver types are compatible, do not show any warnings
        bool isStateComplete = state.InvalidReceiverSides == FittingSide.None;
        // Warnings appear only when no side is still invalid and the programmed pair is
        // incompatible; every other combination clears them.
        bool isCompatiblePair = state.CheckIsReceiverPairCompatible();
        var doNotShowWarning = !isStateComplete || isCompatiblePair;
        if (doNotShowWarning)
        {
            // Both texts and the panel flag are cleared together so the view never shows a stale
            // warning from an earlier state.
            ViewModel.LeftDevice.CableMismatchText = null;
            ViewModel.RightDevice.CableMismatchText = null;
            ViewModel.HasCableMismatch = false;
            return;
        }

        // Otherwise, we have confirmed programmed receiver mismatch, show warning for the mismatched device
        ViewModel.LeftDevice.CableMismatchText = GetCableMismatchText(Side.Left);
        // Like the left side above, the right side always receives a message here, worded from its
        // own installed type.
        ViewModel.RightDevice.CableMismatchText = GetCableMismatchText(Side.Right);
        ViewModel.HasCableMismatch = true;
    }

    /// <summary>
    ///     Use the resistive ID state to refresh the monaural receiver warnings.
    /// </summary>
    /// <param name="side">Side the monaural device is for</param>
    /// <param name="state"><see cref="BinauralReceiverChangeState"/> value to refresh with</param>
    public void RefreshMonauralReceiverWarnings(Side side, BinauralReceiverChangeState state)
    {
        // Each call touches only the view model of the given side, so the event handler calls it
        // once per side.
        var deviceViewModel = ViewModel.Devices[side];
        bool isStateDetermined = !state.InvalidReceiverSides.IsSideIncluded(side);
        // A null installed type is treated as Unknown, which later suppresses the
        // mic-to-standard-cable warning.
        var installedReceiverType = state.InstalledReceiverTypes[side] ?? Receiver.Unknown;

        // The invalid-type warning is set only while this side is still undetermined and its
        // installed type reads StockWithMic; otherwise the text is cleared and the flag is reset.
        bool isReceiverInvalid = !isStateDetermined 
            && installedReceiverType == Receiver.StockWithMic;

        (deviceViewModel.InvalidReceiverTypeText, deviceViewModel.IsInstalledReceiverTypeInvalid) = isReceiverInvalid
            ? (UITranslator.GetFormattedString(OptionsPanelRicReceiverInvalidTypeWarning, GetSideString(side)), true) : (null, false);

        // Just because our 'state' object may still be signalling that things are initializing, that does not mean
        // that the device itself hasn't got the correct receiver information finished yet. They won't match together
        // and will cause flickering if we put the same logic behind both.
        var incorrectReceiverType =
            state.ProgrammedReceiverTypes[side] == Receiver.StockWithMic &&
            state.InstalledReceiverTypes[side] != Receiver.StockWithMic;

        // All four conditions must hold. For example, if StockWithMic is programmed but the
        // installed type is null, incorrectReceiverType is true, but the coalesced Unknown blocks
        // the text. The warning is also never shown when the supported side is binaural.
        var doRefreshWarningText =
            isStateDetermined &&
            installedReceiverType != Receiver.Unknown &&
            _context.FittingDataManager.SupportedSide != FittingSide.Binaural &&
            incorrectReceiverType;

        deviceViewModel.MicToStandardCableText = doRefreshWarningText
            ? UITranslator.GetString(OptionsPanelRicReceiverMicModelWarning)
            : null;
    }

    /// <summary>
    /// Converts the side to a FittingSide and returns the shared singular side label, which is used
    /// as the format argument in the warning texts.
    /// </summary>
    private static string GetSideString(Side side)
    {
        return EnumToCatStringMapper.GetCommonSideString(
            SideConversions.ToFittingSide(side), false, SideStringPluralOption.Singular);
    }

    /// <summary>
    ///     Respond to ResistiveIdStateChange event from our <see cref="BinauralReceiverChangeManager"/> object
    ///     by refreshing our receiver warnings.
    /// </summary>
    /// <param name="sender">Sender of the event; unused</param>
    /// <param name="state">Receiver resistive ID state data</param>
    private void RicReceiverInfo_ResistiveIdStateChange(
        object sender,
        BinauralReceiverChangeState state)
    {
        // The monaural and binaural refreshes write different view model properties, so running
        // all three in this order does not overwrite any warning.
        RefreshMonauralReceiverWarnings(Side.Left, state);
        RefreshMonauralReceiverWarnings(Side.Right, state);
        RefreshBinauralReceiverWarnings(state);
    }

    /// <summary>
    /// Subscribes, then replays LatestState at once so the warnings are correct without waiting for
    /// the next event. SetInActive removes the subscription.
    /// </summary>
    public void SetActive()
    {
        AdjustmentModels.IsActive = true;
        LeftDeviceController.SetActive();
        RightDeviceController.SetActive();
        // This subscription is removed by both SetInActive and Dispose.
        _ricReceiverInfo.ResistiveIdStateChange += RicReceiverInfo_ResistiveIdStateChange;
        // Passes the manager as sender, just as the event would, so the handler runs the same path
        // as a live state change.
        RicReceiverInfo_ResistiveIdStateChange(_ricReceiverInfo, _ricReceiverInfo.LatestState);
    }

    public void SetInActive()
    {
        // Reverses SetActive. Removing a handler that is not attached leaves a C# event unchanged,
        // so calling this while inactive does no harm.
        AdjustmentModels.IsActive = false;
        LeftDeviceController.SetInactive();
        RightDeviceController.SetInactive();
        _ricReceiverInfo.ResistiveIdStateChange -= RicReceiverInfo_ResistiveIdStateChange;
    }

    /// <summary>
    /// The panel counts as dirty as soon as either side's controller reports pending changes.
    /// </summary>
    public bool Dirty => LeftDeviceController.Dirty ||
                         RightDeviceController.Dirty;

    /// <summary>
    /// Goes through the application-wide session controller rather than _context. The result is
    /// true only when none of the supported sides is reported as disconnected.
    /// </summary>
    public async Task<bool> EnsureAllConnected()
    {
        var supportedSide = AdjustmentModels.SupportedSide;
        return await AppController.Instance
            .SessionController.FittingController.Model.FittingDataManager
            .CommServices.GetInterface<IFittingServices>()
            .VerifyIfAnySidesAreDisconnectedAsync(supportedSide) == FittingSide.None;
    }

    /// <summary>
    /// Runs receiver changes for each side that has a pending update and returns a result pair
    /// where any side that was not updated stays null.
    /// </summary>
    public async Task<IReadOnlyPair<ReceiverChangeResult>> PerformReceiverChangeOnApplicableSides()
    {
        var deviceControllers = new Pair<AcousticOptionsDeviceController>();

        // Progress is reset on both sides before selection, so a side that is not updated also
        // shows zero.
        ViewModel.RightDevice.PercentComplete = 0;
        ViewModel.LeftDevice.PercentComplete = 0;

        // IncludeInUpdate changes state as a side effect: a pending side moves to Updating, and a
        // completed side drops back to None.
        if (IncludeInUpdate(ViewModel.RightDevice))
        {
            deviceControllers.Right = RightDeviceController;
        }

        if (IncludeInUpdate(ViewModel.LeftDevice))
        {
            deviceControllers.Left = LeftDeviceController;
        }

        // A controller is kept only if Mute returned true, so the Unmute calls at the end go only
        // to controllers that were actually muted.
        var mutedControllers = deviceControllers.Convert(controller =>
        {
            return controller.Mute() ? controller : null;
        });

        // When both sides are updated, they share one new Guid so their device updates can be
        // linked. A single-side update passes null.
        var binauralSyncKey = deviceControllers.SupportedSide == FittingSide.Binaural
            ? Guid.NewGuid() : default(Guid?);

        // IsInitial indicates that the receiver is part of the initial binaural presentation from BFPro (a Receiver X
        // programming, not a standalone receiver change). On this initial presentation, we need to disable mirroring
        // receivers since it would override properly selected options from BFPro.
        bool suppressMirrorChanges = ViewModel.IsInitial && deviceControllers.SupportedSide == FittingSide.Binaural;

        // The right side is awaited fully before the left side starts, so the two updates run one
        // after the other.
        var results = new Pair<ReceiverChangeResult>
        {
            Right = deviceControllers.Right != null
                ? await deviceControllers.Right.UpdateDeviceMatrix(binauralSyncKey, suppressMirrorChanges) : null,
            Left = deviceControllers.Left != null
                ? await deviceControllers.Left.UpdateDeviceMatrix(binauralSyncKey, suppressMirrorChanges) : null
        };

        // Success reads the new receiver type back from the device; failure shows the
        // failed-update state on that side.
        results.ForEachSide((result, side) =>
        {
            if (result.SuccessfullyCompleted)
            {
                deviceControllers[side].UpdateReceiverTypeFromDevice();
            }
            else
            {
                deviceControllers[side].ShowFailedUpdate();
            }
        });

        // Shared adjustments are reloaded after both sides have reported and before any commit, so
        // the commits act on refreshed models.
        AdjustmentModels.ReloadAdjustments();  // NCC-13789

        // We will wait until the end to commit changes to both sides. If the other side fails (or is still in progress)
        // at the same time, we want to roll the failure back.
        results.ForEachSide((result, side) =>
        {
            if (result.SuccessfullyCompleted)
            {
                // Only sides that succeeded are committed; a failed side keeps its uncommitted
                // state.
                deviceControllers[side].CommitChanges();
            }
        });

        // Unmuting happens last, after the commits, whatever the outcome of each side.
        mutedControllers.ForEach(controller => controller.Unmute());

        return results;
    }

    /// <summary>
    /// Decides whether a side takes part in the update. Completed resets to None and returns false,
    /// Pending becomes Updating and returns true, and None or any other value returns false.
    /// </summary>
    private bool IncludeInUpdate(AcousticOptionsDeviceViewModel device)
    {
        switch (device.UpdatingState)
        {
            case ReceiverChangeUpdateState.Completed:
                device.UpdatingState = ReceiverChangeUpdateState.None;
                return false;
            case ReceiverChangeUpdateState.Pending:
                device.UpdatingState = ReceiverChangeUpdateState.Updating;
                return true;
            case ReceiverChangeUpdateState.Updating:
                // A side already marked Updating makes the whole call throw before any device is
                // muted or updated.
                throw new Exception("An update is already being processed");
            case ReceiverChangeUpdateState.None:
            default:
                return false;
        }
    }

    /// <summary>
    /// Re-reads the receiver type from the device on both sides.
    /// </summary>
    public void UpdateReceiverTypeFromDevice()
    {
        LeftDeviceController.UpdateReceiverTypeFromDevice();
        RightDeviceController.UpdateReceiverTypeFromDevice();
    }

    /// <summary>
    /// Shared adjustments are reloaded before each side rolls back, the same order used after a
    /// receiver change.
    /// </summary>
    public void RollbackChanges()
    {
        AdjustmentModels.ReloadAdjustments(); // NCC-13789
        LeftDeviceController.RollbackChanges();
        RightDeviceController.RollbackChanges();
    }

    /// <summary>
    /// Delegates change tracking to both sides.
    /// </summary>
    public void DataTrackChanges()
    {
        LeftDeviceController.DataTrackChanges();
        RightDeviceController.DataTrackChanges();
    }

    /// <summary>
    /// Clears the flag indicating that the receiver has changed for each device.
    /// </summary>
    public void ClearReceiverChangeFlags()
    {
        // Each side's controller clears its own flag.
        LeftDeviceController.ClearReceiverChangeFlags();
        RightDeviceController.ClearReceiverChangeFlags();
    }

    /// <summary>
    /// Clear the Self-check base line for BTE devices.
    /// </summary>
    public void ClearSelfCheckBaseLineDataForBTEs()
    {
        // Each side's controller handles its own baseline clearing.
        LeftDeviceController.ClearSelfCheckBaseLineDataForBTEs();
        RightDeviceController.ClearSelfCheckBaseLineDataForBTEs();
    }
}

/// <summary>
/// Outcome of one side's receiver change. SuccessfullyCompleted decides whether that side is read
/// back and committed or shown as failed. ComponentState can be null, and UnexpectedException holds
/// any exception the update reported.
/// </summary>
public record ReceiverChangeResult(
    bool SuccessfullyCompleted,
    ComponentStateAfterReceiverChange? ComponentState,
    Exception UnexpectedException);
