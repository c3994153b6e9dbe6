/*
 * Decides on entry whether a wireless fitting may go on, based on the receivers and side settings
 * of this device and the opposite-side device. It gathers a DeviceDetails snapshot for both
 * devices in parallel, then walks a priority chain of checks: an unprogrammed receiver, a missing
 * receiver or read error, both receivers claiming one side, an invalid receiver type, an
 * inward-facing microphone mismatch, and a side mismatch. A side mismatch may be repaired by
 * rewriting the firmware side parameter. When the checks pass it returns the next state; otherwise
 * it aborts fitting on both sides and returns null. User messages are shown inside a scope that
 * pauses the connect timeout.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Fitting.Services;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices.CROS;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus;

public class CheckForReceiverChangeState : WirelessDeviceState
{
    /// <summary>
    /// Per-device snapshot that compares three sides: the side the session assigned
    /// (SideWithinSession), the side stored in firmware (DeviceSide) and the side the receiver
    /// reports (TargetSide).
    /// </summary>
    public class DeviceDetails
    {
        /// <summary>
        /// Both settings are read once and cached in statics for the whole process, so later
        /// configuration changes are not seen.
        /// </summary>
        private static bool? _checkReceiverErrors;
        private static bool? _allowUnprogrammedReceivers;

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

        public bool IsReceiverInwardFacingMicrophone { get; set; }

        public static bool CheckReceiverErrors
        {
            get
            {
                // The `!= false` test means only an explicit false turns receiver checks off; a
                // null setting leaves them on.
                return _checkReceiverErrors ??= AppConfigSettings.GetAppSettingBool("CheckReceiverErrors") != false;
            }
        }

        public static bool AllowUnprogrammedReceivers
        {
            get
            {
                // This is the reverse of CheckReceiverErrors: only an explicit true enables it, so
                // a null setting leaves it off.
                return _allowUnprogrammedReceivers ??= AppConfigSettings.GetAppSettingBool("AllowReceiverCablesToBeProgrammed") == true;
            }
        }

        /// <summary>
        /// Only devices in the session can be in error. Transmitters never trip the receiver test,
        /// because GetDeviceDetails marks them as connected.
        /// </summary>
        public bool InError => InSession && (Exception != null || (CheckReceiverErrors && !IsTransmitter && !ReceiverConnected));

        /// <summary>
        /// Example: session Left, firmware Right, receiver Left gives a mismatch, but
        /// TargetOnWrongSessionSide is false, so EnterAsync fixes it without asking.
        /// </summary>
        public bool HasSideMismatch => InSession && (SideWithinSession != DeviceSide || (SideWithinSession != TargetSide));

        /// <summary>
        /// This is a narrower case of HasSideMismatch: only a receiver that disagrees with the
        /// session side makes EnterAsync prompt the user.
        /// </summary>
        public bool TargetOnWrongSessionSide => InSession && (SideWithinSession != TargetSide);
    }

    /// <summary>
    /// The firmware side is read and written through this parameter as the text name of a Side
    /// value.
    /// </summary>
    private static readonly ParameterIdentifier SideParameterIdentifier = new("FittingConfiguration", "Side");

    /// <summary>
    /// Not used here beyond being handed on to CheckForWirelessPairingConflictState.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource;

    public CheckForReceiverChangeState(IWirelessDeviceStateMachine stateMachine, CancellationTokenSource cancellationTokenSource)
        : base(stateMachine)
    {
        _cancellationTokenSource = cancellationTokenSource;
    }

    public override async Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
    {
        var getThisDeviceDetails = GetDeviceDetails(StateMachine.DeviceModel);
        // When the other side has no firmware control, null is passed in, so its details come back
        // with InSession false and every check below treats it as absent.
        var getOtherDeviceDetails = GetDeviceDetails(StateMachine.ProgrammerModel.DeviceModels[DeviceModel.Side.GetOtherSide()].FirmwareControl == null ? null : StateMachine.ProgrammerModel.DeviceModels[DeviceModel.Side.GetOtherSide()]);

        // GetDeviceDetails stores failures in DeviceDetails.Exception instead of throwing, so
        // reading Result below yields snapshots rather than exceptions.
        await Task.WhenAll(getThisDeviceDetails, getOtherDeviceDetails).ConfigureAwait(false);

        var thisDevice = getThisDeviceDetails.Result;
        var otherDevice = getOtherDeviceDetails.Result;
        // The decision chain sets these flags. The code after the chain then performs side
        // changes, moves on, restarts the session or aborts.
        var performSideChanges = false;
        Exception connectException = null;
        var goToNextState = false;
        var restartSession = false;

        // if we have a receiver prompt the user and terminate the fitting.
        var userNotified = false;

        // Only the device this state machine owns is checked for an unprogrammed receiver. This
        // branch always aborts the fitting, even after programming succeeds.
        if (thisDevice.ReceiverNeedsProgramming)
        {
            Exception caughtEx = null;
            try
            {
                TrackData.TrackUnprogrammedReceiverSerialNumber(thisDevice.DeviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>().LiveDeviceIdentity.SerialNumber);
                var result = ShowProgramReceiverDialog();

                if (!result.IsCanceled)
                {
                    await thisDevice.DeviceModel.FirmwareControl.GetComponent<IDigitalReceiverIdentification>().InitializeCustomCasedReceiverPowerSettingAsync(thisDevice.DigitalReceiverData, result.ReceiverPowerLevel, result.ReceiverModel).ConfigureAwait(false);
                    TrackData.TrackUnprogrammedReceiverDialogPowerSelected(result.ReceiverPowerLevel, result.ReceiverModel);
                    TrackData.TrackUnprogrammedReceiverDialogResult("Success");
                }
                else
                {
                    TrackData.TrackUnprogrammedReceiverDialogResult("Canceled");
                }
            }
            catch (Exception ex)
            {
                caughtEx = ex;
                Log.Error($"{DeviceModel.LoggingIdentity} exception caught while attempting to program unprogrammed receiver.", ex);

                TrackData.TrackUnprogrammedReceiverDialogResult("Error");
            }

            // caughtEx is null after success or cancel, so the abort then carries no error.
            await StateMachine.AbortFittingAsync(caughtEx, abortBothSides: true, hasUserBeenNotified: true).ConfigureAwait(false);
            return null;
        }

        // The else-if chain is in priority order, and only the first matching problem is handled.
        if (thisDevice.InError || otherDevice.InError)
        {
            // if there is a session for both sides or either, show receiver missing error...otherwise, the device was just taken out of the charger
            connectException = thisDevice.Exception ?? otherDevice.Exception ?? new AidNotReadyToBeFitException("Receiver was not present.");
            // The message names only sides whose receiver is missing and that had no read
            // exception. Example: Left has no receiver and Right threw, so the message names Left,
            // connectException is Right's exception, and an exception on its own shows no message.
            FittingSide side = FittingSide.None;

            if (thisDevice.InSession && thisDevice.Exception == null && !thisDevice.ReceiverConnected)
            {
                side = side.AddSide(thisDevice.DeviceModel.Side);
            }

            if (otherDevice.InSession && otherDevice.Exception == null && !otherDevice.ReceiverConnected)
            {
                side = side.AddSide(otherDevice.DeviceModel.Side);
            }

            if (side != FittingSide.None)
            {
                ShowReceiverDisconnectedMessage(side);
                userNotified = true;
            }
        }
        else if
        (
            !thisDevice.IsTransmitter &&
            !otherDevice.IsTransmitter &&
            thisDevice.InSession &&
            otherDevice.InSession &&
            thisDevice.TargetSide == otherDevice.TargetSide
        )
        {
            // Both receivers claim the same side. The message names this device's side if its
            // receiver disagrees with its firmware side, otherwise the other device's side.
            // Example: this firmware Left with receiver Right, other Right with Right, so Left is
            // shown.
            connectException = new AidNotReadyToBeFitException("Receivers Reporting Same Side");
            ShowUserBothReceiversSameSideMessage(thisDevice.TargetSide != thisDevice.DeviceSide ? thisDevice.DeviceSide : otherDevice.DeviceSide);
            userNotified = true;
        }
        else if (!CheckForValidInstalledReceivers(Pair.Create((side) => thisDevice.TargetSide == side ? thisDevice : otherDevice)))
        {
            // The lambda picks, for each side, the device whose receiver reports that side,
            // falling back to the other device. CheckForValidInstalledReceivers has already shown
            // its message when it returns false.
            connectException = new AidNotReadyToBeFitException("Invalid receiver installed.");
            userNotified = true;
        }
        else if (!thisDevice.IsTransmitter && !otherDevice.IsTransmitter && thisDevice.InSession && otherDevice.InSession && thisDevice.IsReceiverInwardFacingMicrophone != otherDevice.IsReceiverInwardFacingMicrophone)
        {
            // Compared only when both devices are non-transmitters in the session.
            connectException = new AidNotReadyToBeFitException("Receivers reporting different inward facing microphone settings.");
            using (StateMachine.CommUI.AcquirePauseConnectTimeoutScope())
            {
                StateMachine.CommUI.ShowReceiverInwardFacingMicrophoneMismatchMessage();
                userNotified = true;
            }
        }
        else if (thisDevice.HasSideMismatch || otherDevice.HasSideMismatch)
        {
            // The user is prompted only when a receiver disagrees with its session side. If only
            // the firmware side parameter is wrong, it is rewritten silently at the else below.
            if (thisDevice.TargetOnWrongSessionSide || otherDevice.TargetOnWrongSessionSide)
            {
                if (thisDevice.HasSideMismatch && otherDevice.HasSideMismatch)
                {
                    // When both devices mismatch, one binaural prompt covers them; otherwise the
                    // monaural prompt names the mismatching device's side.
                    performSideChanges = UserChoosesToCorrectBothSides();
                }
                else
                {
                    performSideChanges = UserChoosesToCorrectSide(thisDevice.HasSideMismatch ? thisDevice : otherDevice);
                }

                userNotified = true;
                // An accepted correction also restarts the session. A declined one leaves
                // performSideChanges false, so fitting aborts with no exception.
                restartSession = performSideChanges;
            }
            else
            {
                // Only the firmware side is stale here, so it is corrected and fitting goes
                // straight on to the next state.
                performSideChanges = true;
            }
        }
        else
        {
            goToNextState = true;
        }

        // Each device is changed on its own, so a failure on the first does not skip the second.
        // If both fail, connectException holds the other device's exception.
        if (performSideChanges)
        {
            if (thisDevice.HasSideMismatch)
            {
                try
                {
                    await PerformSideChange(thisDevice).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    connectException = ex;
                }
            }

            if (otherDevice.HasSideMismatch)
            {
                try
                {
                    await PerformSideChange(otherDevice).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    connectException = ex;
                }
            }

            // Any failed side change sends the fitting to the abort branch carrying that
            // exception.
            goToNextState = connectException == null;
        }

        if (goToNextState)
        {
            if (restartSession)
            {
                // After an accepted side correction, session sides are marked incorrect and the
                // fitting is aborted with no error.
                RestartSession(thisDevice, otherDevice);

                await StateMachine.AbortFittingAsync(null, true, hasUserBeenNotified: userNotified).ConfigureAwait(false);
                return null;
            }
            else
            {
                // update old hearing aids must clear their pairing when attempting another fit.
                if (StateMachine.CommunicationsManager.FittingType == FittingType.UpdateTier)
                {
                    return new WirelessCreateHACState(StateMachine);
                }

                // Otherwise the fitting goes on to the pairing conflict check, with the same
                // cancellation source.
                return new CheckForWirelessPairingConflictState(StateMachine, _cancellationTokenSource);
            }
        }
        else
        {
            // userNotified lets the abort know whether a message has already been shown.
            await StateMachine.AbortFittingAsync(connectException, true, hasUserBeenNotified: userNotified).ConfigureAwait(false);
            return null;
        }
    }

    /// <summary>
    /// Returns false only after telling the user to install a standard receiver. A side maps to
    /// null when its receiver is correct, unknown or ambiguous, and to its parsed receiver type
    /// otherwise.
    /// </summary>
    private bool CheckForValidInstalledReceivers(IReadOnlyPair<DeviceDetails> deviceDetails)
    {
        var instrumentConfigurationProvider = ProFit.Framework.Utils.NGDataUtils.RepositoryContainer.GetRepository<IInstrumentConfigurationProvider>();

        var detailsByRicReceiverType = deviceDetails.Convert((details, side) =>
        {
            // With no device model the receiver type cannot be judged, so that side yields null.
            if (details.DeviceModel == null)
            {
                // in this situation ReceiverType is not known...leave them set to null
                return null;
            }

            if(details.IsTransmitter)
            {
                // leave as null...more specific
                return null;
            }

            // The marketed circuit configuration is checked against the variant that matches the
            // installed receiver's inward-microphone capability.
            var marketed = details.DeviceModel.MarketedHearingAidConfiguration.CircuitConfiguration.Name;
        
            if (details.IsReceiverInwardFacingMicrophone ? CircuitConfigurationNameExtensions.TryGetCircuitConfigurationWithInwardMic(marketed, out var same) : CircuitConfigurationNameExtensions.TryGetCircuitConfigurationWithoutInwardMic(marketed, out same))
            {
                // Example: the receiver has an inward mic and the marketed configuration is
                // already the with-mic variant, so the lookup returns the same name and the side
                // passes.
                if (Equals(marketed, same))
                {
                    // correct receiver is installed
                    return null;
                }

                // receiver is installed but might have been programmed for the other receiver type, so double check
                var cfg = details.DeviceModel.MarketedHearingAidConfiguration;
                // If a hearing aid configuration exists for the other variant with this receiver's
                // matrix output and gain, it cannot tell which receiver is intended, so the side
                // passes.
                if (instrumentConfigurationProvider.GetHearingAidConfigurationId(cfg.ProductProfile, cfg.Tier, (int) cfg.Style, details.DigitalReceiverData.MatrixOutput, details.DigitalReceiverData.MatrixGain, same).HasValue)
                {
                    // hearing aids are correct for the other receiver...we do not know what receiver is properly installed
                    return null;
                }
            }

            // Reached when no matching variant exists or the ambiguity check found no
            // configuration, so the receiver's own type is reported.
            return ReceiverTypeHelper.ToComponentReceiver(ReceiverTypeHelper.Parse(details.DigitalReceiverData));
        });

        if (detailsByRicReceiverType.Any())
        {
            var supportedSide = detailsByRicReceiverType.SupportedSide;
            // Only the first result is inspected. A stock receiver with mic stops the fitting; any
            // other type is only logged and fitting continues.
            var receiverType = detailsByRicReceiverType.First();

            if (receiverType == RicReceiverType.StockWithMic)
            {
                Log.Warn($"Invalid receiver type {receiverType} detected for {supportedSide} device, ending fitting after message.");

                // The using declaration keeps the connect timeout paused until the method returns.
                using var pauseScope = StateMachine.CommUI.AcquirePauseConnectTimeoutScope();
                StateMachine.CommUI.ShowInstallStandardReceiverMessage(supportedSide);
                return false;
            }

            Log.Warn($"Unexpected source of invalid receiver type {receiverType} detected for {supportedSide} device, continuing fitting with no message");
        }

        return true;
    }

    private void RestartSession(DeviceDetails thisDevice, DeviceDetails otherDevice)
    {
        // This device is always in the session here; the other device is marked only if it has a
        // session side.
        thisDevice.DeviceModel.SetIncorrectSessionSide();

        if (otherDevice.InSession)
        {
            otherDevice.DeviceModel.SetIncorrectSessionSide();
        }
    }

    private bool UserChoosesToCorrectSide(DeviceDetails deviceDetails)
    {
        using (StateMachine.CommUI.AcquirePauseConnectTimeoutScope())
        {
            // A true result makes EnterAsync perform the side change and restart the session.
            return StateMachine.CommUI.ShowReceiverSideMessageMonarual(deviceDetails.DeviceModel.Side);
        }
    }

    private bool UserChoosesToCorrectBothSides()
    {
        using (StateMachine.CommUI.AcquirePauseConnectTimeoutScope())
        {
            return StateMachine.CommUI.ShowReceiverSideMessageBinaural();
        }
    }

    private void ShowUserBothReceiversSameSideMessage(Side side)
    {
        using (StateMachine.CommUI.AcquirePauseConnectTimeoutScope())
        {
            StateMachine.CommUI.ShowReceiverSideMessageConflictingReceivers(side.ToFittingSide());
        }
    }

    private void ShowReceiverDisconnectedMessage(FittingSide side)
    {
        using (StateMachine.CommUI.AcquirePauseConnectTimeoutScope())
        {
            StateMachine.CommUI.ShowReceiverDisconnectedMessage(side);
        }
    }

    /// <summary>
    /// The dialog result carries the cancel flag and the power level and receiver model used to
    /// program the receiver.
    /// </summary>
    private ProgramReceiverDialogResult ShowProgramReceiverDialog()
    {
        using (StateMachine.CommUI.AcquirePauseConnectTimeoutScope())
        {
            return StateMachine.CommUI.ShowProgramReceiverDialog();
        }
    }

    private async Task<Side> GetDeviceSide(IFirmwareControl firmwareControl)
    {
        var hearingAidAccess = firmwareControl?.GetComponent<IDigitalParameterAccess>();
        // The side is read with verification, preferring the volatile value, then mapped to a Side
        // by ParameterValueToSide.
        var value = await hearingAidAccess.ReadValueAsync<string>(SideParameterIdentifier, verify: true, preferVolatileWhenAvailable: true);
        return ParameterValueToSide(value);
    }

    private async Task<IDigitalReceiverData> GetReceiverInfo(IDigitalReceiverIdentification receiverService)
    {
        try
        {
            // Waits up to half a second for the receiver to appear. allowUnprogrammedReceivers
            // follows the cached app setting.
            return await receiverService.ReadDigitalReceiverInformationAsync(confirmReceiverPresenceBeforeReading: true, maxWaitForReceiverPresent: TimeSpan.FromSeconds(.5), allowUnprogrammedReceivers: DeviceDetails.AllowUnprogrammedReceivers).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A failed read is treated as no receiver, so GetDeviceDetails records
            // ReceiverConnected as false.
            Log.Warn($"{DeviceModel.LoggingIdentity}: No receiver present (exception caught).", ex);
            // assume no receiver present
            return null;
        }
    }

    /// <summary>
    /// Writes the session side into the firmware side parameter, then asks the firmware to
    /// regenerate its contexts. Errors are logged and rethrown, so EnterAsync records them as
    /// connectException.
    /// </summary>
    private async Task PerformSideChange(DeviceDetails deviceDetails)
    {
        var firmwareControl = deviceDetails.DeviceModel.FirmwareControl;
        var hearingAidAccess = firmwareControl?.GetComponent<IDigitalParameterAccess>();
        var side = deviceDetails.DeviceModel.Side;

        try
        {
            // change hearing aid side
            if (hearingAidAccess is { } && hearingAidAccess.Contains(SideParameterIdentifier))
            {
                // The write is mirrored and fails on a read-only parameter. It reaches the device
                // only through the commit that follows.
                hearingAidAccess.WriteValues(
                    new DigitalInstrumentValues()
                    {
                        { SideParameterIdentifier, side.ToString() },
                    },
                    MirroredParameterOption.Mirrored,
                    throwOnReadOnly: true);

                await hearingAidAccess.CommitWritesAsync(true);
            }

            // send a command to the HAs to have them regenerate their contexts
            var lpiService = firmwareControl.Piccolo.Services.Programming.Lpi.RefreshContextsV1;

            // The context refresh runs only when the firmware exposes this service and reports it
            // as supported.
            if (lpiService is { IsSupported: true })
            {
                await lpiService.RefreshAllContextsAsync().ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            Log.Error($"{DeviceModel.LoggingIdentity}: Error occurred when changing the side.", ex);
            throw;
        }
    }

    private static Side ParameterValueToSide(string value)
    {
        // Matching is case-insensitive against the enum names. Any other text becomes Side.None,
        // which then differs from the session side and counts as a side mismatch.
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

    private async Task<DeviceDetails> GetDeviceDetails(IDeviceModel deviceModel)
    {
        // A null model gives a snapshot with InSession false, which passes every check in
        // EnterAsync.
        var retVal = new DeviceDetails
        {
            DeviceModel = deviceModel
        };

        try
        {
            if (deviceModel != null)
            {
                retVal.SideWithinSession = deviceModel.Side;
                // InSession is set before any firmware read, so an exception thrown later still
                // makes the snapshot count as InError.
                retVal.InSession = true;

                var firmwareControl = deviceModel.FirmwareControl;
                if (firmwareControl != null)
                {
                    retVal.DeviceSide = (await GetDeviceSide(firmwareControl).ConfigureAwait(false));
                    var receiverService = firmwareControl.GetComponent<IDigitalReceiverIdentification>();
                    var crosDeviceTypeAccess = firmwareControl.GetComponent<ICrosDeviceTypeAccess>();

                    // A transmitter has no receiver to read, so its target side follows the
                    // session and it counts as connected, which keeps it out of receiver errors
                    // and receiver-side mismatches.
                    if (crosDeviceTypeAccess != null && crosDeviceTypeAccess.GetCrosDeviceType() == CrosDeviceType.Transmitter)
                    {
                        retVal.IsTransmitter = true;
                        retVal.TargetSide = retVal.SideWithinSession;
                        retVal.ReceiverConnected = true;
                    }
                    else
                    {
                        retVal.IsTransmitter = false;
                        // The receiver is read only for BTE shells whose firmware offers the
                        // receiver identification service.
                        if (receiverService != null && deviceModel.MarketedHearingAidConfiguration.ShellCode == ShellCode.BTE)
                        {
                            var receiverData = await GetReceiverInfo(receiverService).ConfigureAwait(false);
                            retVal.DigitalReceiverData = receiverData;
                            retVal.ReceiverConnected = receiverData != null;
                            // Programming is needed only when allowed and the receiver is absent
                            // or reports not initialized.
                            retVal.ReceiverNeedsProgramming = DeviceDetails.AllowUnprogrammedReceivers && receiverData?.IsInitialized != true;

                            if (receiverData != null)
                            {
                                retVal.TargetSide = receiverData.ReceiverSide;

                                // The inward-microphone flag comes from the receiver's sensor
                                // capabilities and feeds the mismatch check and the variant
                                // lookup.
                                retVal.IsReceiverInwardFacingMicrophone = receiverData.SensorCapabilities.HasFlag(SensorCapabilityFlags.InwardFacingMicrophone);
                            }
                            else if (DeviceDetails.CheckReceiverErrors)
                            {
                                // no receiver connected...not allowed to program it
                            }
                            else
                            {
                                // With receiver checks off, a missing receiver takes the firmware
                                // side as its target, so it only mismatches if the firmware side
                                // itself is wrong.
                                retVal.TargetSide = retVal.DeviceSide;
                            }
                        }
                        else
                        {
                            // if i cannot connect to the hearing aid, exception thrown
                            retVal.ReceiverConnected = true;
                            // With no receiver to read, a receiver is assumed and its target
                            // follows the session side.
                            retVal.TargetSide = retVal.SideWithinSession;
                        }
                    }
                }
                else
                {
                    // A session device without firmware control counts as having no receiver,
                    // which is an error while receiver checks are on.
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
            // The exception is kept on the snapshot instead of thrown, so EnterAsync can report it
            // and still inspect the other device.
            retVal.Exception = ex;
        }

        return retVal;
    }
}
