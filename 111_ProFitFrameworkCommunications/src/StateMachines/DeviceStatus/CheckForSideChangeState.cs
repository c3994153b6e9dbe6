/*
 * Decides, as a wireless device enters this step, whether its session side, its firmware's stored
 * side and the side of an attached receiver agree, and then either moves the state machine on or
 * aborts the fitting. EnterAsync builds a DeviceDetails snapshot for this device and for the
 * opposite side concurrently. It then checks, in fixed priority, for an unprogrammed receiver, for
 * read errors or missing receivers, for two receivers claiming one side, and for side mismatches.
 * Mismatches where the receiver disagrees with the session side need the user's consent through
 * CommUI and end in a session restart; other mismatches are corrected by rewriting the firmware
 * side without asking. Every abort path returns null instead of a next state.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices.CROS;
using ProFit.DataTracking;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using static PRINOZO.Common.ComponentFramework.Data.StringEnumerationBase;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    public class CheckForSideChangeState : WirelessDeviceState
    {
        /// <summary>
        /// Only passed on to CheckForWirelessPairingConflictState, so the next state shares this
        /// cancellation source.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        public CheckForSideChangeState(IWirelessDeviceStateMachine stateMachine, CancellationTokenSource cancellationTokenSource)
            : base(stateMachine)
        {
            _cancellationTokenSource = cancellationTokenSource;
        }

        public override async Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            var thisDevice = GetDeviceDetails(StateMachine.DeviceModel);

            var otherDeviceModel = StateMachine.ProgrammerModel.DeviceModels[DeviceModel.Side.GetOtherSide()];
            // An opposite-side model without firmware control is passed as null, so its details
            // have InSession false and every check below ignores it; RestartSession relies on that
            // flag before touching its DeviceModel.
            var otherDevice = GetDeviceDetails(otherDeviceModel?.FirmwareControl != null ? otherDeviceModel : null);

            // GetDeviceDetails stores its own exceptions in DeviceDetails.Exception, so both
            // lookups complete and Result can be read without blocking once WhenAll has finished.
            var deviceDetailsResults = await Task.WhenAll(thisDevice, otherDevice).ConfigureAwait(false);
            var thisDeviceDetails = thisDevice.Result;
            var otherDeviceDetails = otherDevice.Result;

            Exception exception = null;
            var restartSession = false;

            // sideChanged means the step may continue.
            var sideChanged = false;
            // Set true wherever this step has already shown the user a message or dialog, and
            // passed through to AbortFittingAsync.
            var abortingFittingAlreadyRun = false;

            // An unprogrammed receiver on this device takes precedence over every other check and
            // always ends the fitting: both sides are aborted whether the dialog succeeded, was
            // cancelled or failed, and only a failure passes an exception. Only this device's flag
            // is checked, not the opposite side's.
            if (thisDeviceDetails.ReceiverNeedsProgramming)
            {
                Exception failureException = null;
                try
                {
                    TrackData.TrackUnprogrammedReceiverSerialNumber(thisDeviceDetails.DeviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>().LiveDeviceIdentity.SerialNumber);
                    // The dialog returns the chosen power level and custom cased receiver model,
                    // which are written to the receiver only when the user did not cancel.
                    var (cancelled, power, model) = ShowProgramReceiverDialog();
                    if (!cancelled)
                    {
                        await thisDeviceDetails.DeviceModel.FirmwareControl.GetComponent<IDigitalReceiverIdentification>().InitializeCustomCasedReceiverPowerSettingAsync(thisDeviceDetails.DigitalReceiverData, power, model).ConfigureAwait(false);
                        TrackData.TrackUnprogrammedReceiverDialogPowerSelected(power, model);
                        TrackData.TrackUnprogrammedReceiverDialogResult("Success");
                    }
                    else
                    {
                        TrackData.TrackUnprogrammedReceiverDialogResult("Canceled");
                    }
                }
                catch (Exception ex)
                {
                    failureException = ex;
                    Log.Error(FormattableString.Invariant($"{DeviceModel.LoggingIdentity} exception caught while attempting to program unprogrammed receiver."), ex);
                    TrackData.TrackUnprogrammedReceiverDialogResult("Error");
                }

                // The third argument is true, as on the other paths where a dialog has already
                // been shown.
                await StateMachine.AbortFittingAsync(failureException, abortBothSides: true, true).ConfigureAwait(false);
                return null;
            }
            else if (thisDeviceDetails.InError || otherDeviceDetails.InError)
            {
                // A read error or missing receiver on either in-session side ends the fitting;
                // this device's exception wins over the opposite side's, and a generic not-ready
                // exception is used when the only problem is an absent receiver.
                exception = thisDeviceDetails.Exception ?? otherDeviceDetails.Exception ?? new AidNotReadyToBeFitException("Receiver was not present.");
                // Sides are collected only when the problem is a missing receiver and not an
                // exception: this Left device without a receiver and a Right device that threw
                // give FittingSide Left only.
                var disconnectedSide = FittingSide.None;
                if (thisDeviceDetails.InSession && thisDeviceDetails.Exception == null && !thisDeviceDetails.ReceiverConnected)
                {
                    disconnectedSide = disconnectedSide.AddSide(thisDeviceDetails.DeviceModel.Side);
                }
                if (otherDeviceDetails.InSession && otherDeviceDetails.Exception == null && !otherDeviceDetails.ReceiverConnected)
                {
                    disconnectedSide = disconnectedSide.AddSide(otherDeviceDetails.DeviceModel.Side);
                }
                // When both problems are exceptions no message is shown here and the flag stays
                // false.
                if (disconnectedSide != FittingSide.None)
                {
                    ShowReceiverDisconnectedMessage(disconnectedSide);
                    abortingFittingAlreadyRun = true;
                }
            }
            else if (!thisDeviceDetails.IsTransmitter && !otherDeviceDetails.IsTransmitter &&
                     thisDeviceDetails.InSession && otherDeviceDetails.InSession &&
                     thisDeviceDetails.TargetSide == otherDeviceDetails.TargetSide)
            {
                // Two in-session receivers targeting one side cannot be resolved automatically.
                // The message names the device whose receiver is on the wrong side: with this
                // DeviceSide Left, the other Right and both targets Left, this device matches, so
                // Right is reported.
                exception = new AidNotReadyToBeFitException("Receivers Reporting Same Side");
                ShowUserBothReceiversSameSideMessage(thisDeviceDetails.TargetSide == thisDeviceDetails.DeviceSide ? otherDeviceDetails.DeviceSide : thisDeviceDetails.DeviceSide);
                abortingFittingAlreadyRun = true;
            }
            else if (thisDeviceDetails.HasSideMismatch || otherDeviceDetails.HasSideMismatch)
            {
                // Becomes true without asking when the receivers agree with the session side and
                // only the stored firmware side differs.
                bool confirmedSideChange;

                // A receiver whose side disagrees with the session side needs the user's consent;
                // one binaural prompt is used only when both devices are mismatched.
                if (thisDeviceDetails.TargetOnWrongSessionSide || otherDeviceDetails.TargetOnWrongSessionSide)
                {
                    if (thisDeviceDetails.HasSideMismatch && otherDeviceDetails.HasSideMismatch)
                    {
                        confirmedSideChange = UserChoosesToCorrectBothSides();
                    }
                    else
                    {
                        confirmedSideChange = UserChoosesToCorrectSide(thisDeviceDetails.HasSideMismatch ? thisDeviceDetails : otherDeviceDetails);
                    }
                    abortingFittingAlreadyRun = true;
                    // Accepting also forces RestartSession and an abort after the side is written;
                    // declining leaves sideChanged false, so the fitting aborts with a null
                    // exception.
                    restartSession = confirmedSideChange;
                }
                else
                {
                    confirmedSideChange = true;
                }

                if (confirmedSideChange)
                {
                    // Each mismatched device is corrected in turn, and a failure on this device
                    // does not stop the attempt on the other; if both fail, the opposite side's
                    // exception is kept.
                    if (thisDeviceDetails.HasSideMismatch)
                    {
                        try
                        {
                            await PerformSideChange(thisDeviceDetails).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            exception = ex;
                        }
                    }

                    if (otherDeviceDetails.HasSideMismatch)
                    {
                        try
                        {
                            await PerformSideChange(otherDeviceDetails).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            exception = ex;
                        }
                    }
                    // A single failed write is enough to abort the fitting with that exception.
                    sideChanged = exception == null;
                }
            }
            else
            {
                // No problem was found, so the current sides are kept.
                sideChanged = true;
            }

            if (sideChanged)
            {
                if (restartSession)
                {
                    // Marks the sides incorrect and aborts both sides with no exception, returning
                    // no next state.
                    RestartSession(thisDeviceDetails, otherDeviceDetails);
                    await StateMachine.AbortFittingAsync(null, abortBothSides: true, abortingFittingAlreadyRun).ConfigureAwait(false);
                    return null;
                }
                else
                {
                    // Tier updates go straight to WirelessCreateHACState; any other fitting type
                    // checks for wireless pairing conflicts next.
                    switch (StateMachine.CommunicationsManager.FittingType)
                    {
                        case FittingType.UpdateTier:
                            return new WirelessCreateHACState(StateMachine);
                        default:
                            return new CheckForWirelessPairingConflictState(StateMachine, _cancellationTokenSource);
                    }
                }
            }
            else
            {
                // Covers every failure path above; exception may be null, for example when the
                // user declined a side correction.
                await StateMachine.AbortFittingAsync(exception, abortBothSides: true, abortingFittingAlreadyRun).ConfigureAwait(false);
                return null;
            }
        }

        /// <summary>
        /// Flags this device's model, and the opposite model only when it is in session, because an
        /// out-of-session DeviceDetails can carry a null DeviceModel.
        /// </summary>
        private void RestartSession(DeviceDetails thisDevice, DeviceDetails otherDevice)
        {
            thisDevice.DeviceModel.SetIncorrectSessionSide();

            if (otherDevice.InSession)
            {
                otherDevice.DeviceModel.SetIncorrectSessionSide();
            }
        }

        /// <summary>
        /// Asks about one device, named by its session side; the returned bool becomes
        /// confirmedSideChange.
        /// </summary>
        private bool UserChoosesToCorrectSide(DeviceDetails deviceDetails)
        {
            return StateMachine.CommUI.ShowReceiverSideMessageMonarual(deviceDetails.DeviceModel.Side);
        }

        private bool UserChoosesToCorrectBothSides()
        {
            return StateMachine.CommUI.ShowReceiverSideMessageBinaural();
        }

        /// <summary>
        /// CommUI takes a FittingSide, so the Side is converted first.
        /// </summary>
        private void ShowUserBothReceiversSameSideMessage(Side side)
        {
            StateMachine.CommUI.ShowReceiverSideMessageConflictingReceivers(side.ToFittingSide());
        }

        private void ShowReceiverDisconnectedMessage(FittingSide side)
        {
            StateMachine.CommUI.ShowReceiverDisconnectedMessage(side);
        }

        /// <summary>
        /// Forwards the CommUI dialog result unchanged as a named tuple.
        /// </summary>
        private (bool Cancelled, ReceiverPowerLevel Power, CustomCasedReceiverModel model) ShowProgramReceiverDialog()
        {
            var (cancelled, power, model) = StateMachine.CommUI.ShowProgramReceiverDialog();
            return (cancelled, power, model);
        }

        /// <summary>
        /// Reads the firmware's stored side as text and maps it to Side; a read exception
        /// propagates to GetDeviceDetails, which records it.
        /// </summary>
        private async Task<Side> GetDeviceSide(IFirmwareControl firmwareControl)
        {
            var digitalParameterAccess = firmwareControl?.GetComponent<IDigitalParameterAccess>();
            var side = await digitalParameterAccess.ReadValueAsync<string>(SideParameterIdentifier);
            return ParameterValueToSide(side);
        }

        /// <summary>
        /// Asks for receiver presence to be confirmed before reading, passes a half-second
        /// TimeSpan, and lets the app setting decide whether an uninitialized receiver may be read.
        /// Any exception is logged as a warning and turned into null, which GetDeviceDetails treats
        /// as no receiver connected.
        /// </summary>
        private async Task<IDigitalReceiverData> GetReceiverInfo(IDigitalReceiverIdentification receiverService)
        {
            try
            {
                return await receiverService.ReadDigitalReceiverInformationAsync(confirmReceiverPresenceBeforeReading: true, default(CancellationToken), TimeSpan.FromSeconds(0.5), allowUnprogrammedReceivers: DeviceDetails.AllowUnprogrammedReceivers).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Warn(FormattableString.Invariant($"{DeviceModel.LoggingIdentity}: No receiver present (exception caught)."), ex);
                return null;
            }
        }

        /// <summary>
        /// Writes the device's session side into its firmware Side parameter when the firmware has
        /// that parameter, commits it, then refreshes all Lpi contexts when that command is
        /// supported. Errors are logged and rethrown so EnterAsync can record them and abort.
        /// </summary>
        private async Task PerformSideChange(DeviceDetails deviceDetails)
        {
            var firmwareControl = deviceDetails.DeviceModel.FirmwareControl;
            var digitalParameterAccess = firmwareControl?.GetComponent<IDigitalParameterAccess>();
            var dormerex2Side = deviceDetails.DeviceModel.Side;

            try
            {
                if (digitalParameterAccess != null && digitalParameterAccess.Contains(SideParameterIdentifier))
                {
                    digitalParameterAccess.WriteValues(new DigitalInstrumentValues { { SideParameterIdentifier, dormerex2Side.ToString() } }, MirroredParameterOption.DontWrite);
                    await digitalParameterAccess.CommitWritesAsync();
                }

                if (firmwareControl.Piccolo.Services.Programming.Lpi.RefreshContextsV1 is ILpiRefreshContextsV1Command refreshContextsCommand
                 && refreshContextsCommand.IsSupported)
                {
                    await refreshContextsCommand.RefreshAllContextsAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(FormattableString.Invariant($"{DeviceModel.LoggingIdentity}: Error occurred when changing the side."), ex);
                throw;
            }
        }

        /// <summary>
        /// Compares with the text of Side.Left and Side.Right, ignoring letter case and culture, so
        /// a value differing only in case still matches; any other text gives Side.None.
        /// </summary>
        private static Side ParameterValueToSide(string value)
        {
            if (value.Equals(Side.Left.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return Side.Left;
            }

            if (value.Equals(Side.Right.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return Side.Right;
            }

            return Side.None;
        }

        /// <summary>
        /// Builds one side's snapshot; exceptions raised inside are stored in Exception, leaving
        /// later fields at their defaults.
        /// </summary>
        private async Task<DeviceDetails> GetDeviceDetails(IDeviceModel deviceModel)
        {
            var retVal = new DeviceDetails { DeviceModel = deviceModel };

            try
            {
                // A null model means no device on this side: InSession is set false, so every
                // check in EnterAsync ignores it.
                if (deviceModel != null)
                {
                    retVal.SideWithinSession = deviceModel.Side;
                    retVal.InSession = true;
                    var firmwareControl = deviceModel.FirmwareControl;
                    if (firmwareControl != null)
                    {
                        retVal.DeviceSide = await GetDeviceSide(firmwareControl).ConfigureAwait(false);

                        var receiverService = firmwareControl.GetComponent<IDigitalReceiverIdentification>();
                        var transmitterBase = firmwareControl.GetComponent<ICrosDeviceTypeAccess>();
                        // A CROS transmitter counts as connected with its target equal to its
                        // session side, so it can never cause a target mismatch.
                        if (transmitterBase?.GetCrosDeviceType() == CrosDeviceType.Transmitter)
                        {
                            retVal.IsTransmitter = true;
                            retVal.TargetSide = retVal.SideWithinSession;
                            retVal.ReceiverConnected = true;
                        }
                        else
                        {
                            retVal.IsTransmitter = false;
                            // Receivers are read only for rechargeable CROS shells with a receiver
                            // service; other devices are treated as connected and targeted at
                            // their session side.
                            if (receiverService != null && deviceModel.MarketedHearingAidConfiguration.ShellCode == ShellCode.RechargeableCros)
                            {
                                var receiverInfo = await GetReceiverInfo(receiverService).ConfigureAwait(false);
                                retVal.DigitalReceiverData = receiverInfo;
                                retVal.ReceiverConnected = receiverInfo != null;
                                // Also true when no receiver info could be read, as long as the
                                // setting allows unprogrammed receivers.
                                retVal.ReceiverNeedsProgramming = DeviceDetails.AllowUnprogrammedReceivers && receiverInfo?.IsInitialized != true;
                                if (receiverInfo != null)
                                {
                                    retVal.TargetSide = receiverInfo.ReceiverSide;
                                }
                                else if (!DeviceDetails.CheckReceiverErrors)
                                {
                                    // With receiver checks off, a missing receiver takes the
                                    // firmware side, so it cannot cause a mismatch by itself; with
                                    // checks on, TargetSide keeps its default and InError flags
                                    // the device.
                                    retVal.TargetSide = retVal.DeviceSide;
                                }
                            }
                            else
                            {
                                retVal.ReceiverConnected = true;
                                retVal.TargetSide = retVal.SideWithinSession;
                            }
                        }
                    }
                    else
                    {
                        // Reached only for this device, since EnterAsync passes null for an
                        // opposite model without firmware control; with receiver checks on, this
                        // makes the device InError.
                        retVal.ReceiverConnected = false;
                    }
                }
                else
                {
                    retVal.InSession = false;
                }
            }
            catch (Exception ex)
            {
                retVal.Exception = ex;
            }

            return retVal;
        }

        /// <summary>
        /// Identifies the firmware side parameter, used both to read and to write it.
        /// </summary>
        private static ParameterIdentifier SideParameterIdentifier = new ParameterIdentifier("FittingConfiguration", "Side");

        /// <summary>
        /// Per-side snapshot from GetDeviceDetails comparing three sides: SideWithinSession from
        /// the session model, DeviceSide from firmware, and TargetSide from the receiver or a
        /// fallback.
        /// </summary>
        public class DeviceDetails
        {
            public bool InSession { get; set; }

            public bool IsTransmitter { get; set; }

            public IDeviceModel DeviceModel { get; set; }

            public bool ReceiverConnected { get; set; }

            public Exception Exception { get; set; }

            public Side DeviceSide { get; set; }

            public Side TargetSide { get; set; }

            public Side SideWithinSession { get; set; }

            public bool ReceiverNeedsProgramming { get; set; }

            public IDigitalReceiverData DigitalReceiverData { get; set; }

            /// <summary>
            /// Both settings are read on first access and cached in these nullable fields.
            /// </summary>
            private static bool? _checkReceiverErrors;

            public static bool CheckReceiverErrors
            {
                get
                {
                    if (!_checkReceiverErrors.HasValue)
                    {
                        // A missing setting counts as enabled; only an explicit false turns
                        // receiver checks off.
                        _checkReceiverErrors = AppConfigSettings.GetAppSettingBool("CheckReceiverErrors") != false;
                    }

                    return _checkReceiverErrors.Value;
                }
            }

            private static bool? _allowUnprogrammedReceivers;

            public static bool AllowUnprogrammedReceivers
            {
                get
                {
                    if (!_allowUnprogrammedReceivers.HasValue)
                    {
                        // Unlike CheckReceiverErrors, a missing setting here means disabled.
                        _allowUnprogrammedReceivers = AppConfigSettings.GetAppSettingBool("AllowReceiverCablesToBeProgrammed") ?? false;
                    }

                    return _allowUnprogrammedReceivers.Value;
                }
            }

            /// <summary>
            /// Only in-session devices can be in error, either from a captured exception or, with
            /// checks enabled, as a non-transmitter with no receiver connected.
            /// </summary>
            public bool InError
            {
                get
                {
                    return InSession &&
                        (Exception != null ||
                         CheckReceiverErrors && !IsTransmitter && !ReceiverConnected);
                }
            }

            /// <summary>
            /// Example: session Left, firmware Right and receiver Left is a mismatch that is
            /// corrected without asking, because TargetOnWrongSessionSide is false.
            /// </summary>
            public bool HasSideMismatch
            {
                get
                {
                    return InSession && (SideWithinSession != DeviceSide || SideWithinSession != TargetSide);
                }
            }

            /// <summary>
            /// True when the receiver's side disagrees with the session side; EnterAsync then asks
            /// the user and restarts the session.
            /// </summary>
            public bool TargetOnWrongSessionSide
            {
                get
                {
                    return InSession && SideWithinSession != TargetSide;
                }
            }
        }
    }
}
