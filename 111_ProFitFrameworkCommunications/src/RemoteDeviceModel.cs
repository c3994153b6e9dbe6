using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.VirtualFitting.Features.Framework;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Framework.Communications;

/// <summary>
/// Remote fitting version of <see cref="DeviceModel" /> providing device communications.
/// </summary>
public class RemoteDeviceModel : DeviceModel, IRemoteDeviceModel
{
    #region Private Variables
    /// <summary>
    /// Separate remote firmware control used for reads and programs.
    /// Kept whenever a firmware control is set so it can be restored after a disconnect.
    /// </summary>
    private IFirmwareControl? _remoteFirmwareControl;

    /// <summary>
    /// Remote device connection manager used for managing reconnects and accessing <see cref="_remoteFirmwareControl"/>.
    /// </summary>
    private readonly IRemoteDeviceConnectionManager _remoteDeviceConnectionManager;
    #endregion

    #region Properties
    /// <inheritdoc/>
    public override IFirmwareControl? FirmwareControl
    {
        get => base.FirmwareControl;
        // A null assignment clears the base control but keeps the cached remote one, so a
        // disconnect can later be undone by RestoreRemoteFirmwareControlAndSyncWithFittingAsync.
        protected set
        {
            base.FirmwareControl = value;

            if (value != null)
            { 
                 _remoteFirmwareControl = value; 
            }
        }
    }

    /// <inheritdoc/>
    public override IProductUpdatePath? FirmwareUpgradeInfo => null;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteDeviceModel"/> class.
    /// </summary>
    /// <param name="side">The side of the device model.</param>
    /// <param name="communicationsManager">The communications manager to use.</param>
    /// <param name="patientDataProvider">The patient data provider to use.</param>
    /// <param name="reconnectHearingAidPlan">The reconnect hearing aid plan.</param>
    /// <param name="deviceConnectionManagerFactory">The device connection manager factory.</param>
    /// <param name="getIsInFittingSession">A delegate for whether the communications manager is in an active fitting session.</param>
    public RemoteDeviceModel(Side side, ICommunicationsManager communicationsManager, IPatientDataProvider patientDataProvider,
                             IReconnectHearingAidPlan reconnectHearingAidPlan, IDeviceConnectionManagerFactory deviceConnectionManagerFactory, Func<bool> getIsInFittingSession)
        : base(side, communicationsManager, patientDataProvider, reconnectHearingAidPlan, deviceConnectionManagerFactory, getIsInFittingSession)
    {
        // The cast throws if the factory did not produce a remote connection manager for this
        // programmer.
        _remoteDeviceConnectionManager = (IRemoteDeviceConnectionManager) DeviceConnectionManager;
        _remoteDeviceConnectionManager.RemoteDeviceConnectionRestored += DeviceConnectionManagerOnDeviceConnectionRestored;
    }
    #endregion

    #region Public Methods
    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        // Unsubscribes only on the first dispose, so a repeated call never unsubscribes twice.
        if (!IsDisposed)
        {
            _remoteDeviceConnectionManager.RemoteDeviceConnectionRestored -= DeviceConnectionManagerOnDeviceConnectionRestored;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Returns true when a firmware control is in place afterwards; does nothing if one is already
    /// set, and returns false if no remote control was ever cached.
    /// </summary>
    public async Task<bool> RestoreRemoteFirmwareControlAndSyncWithFittingAsync()
    {
        if (FirmwareControl == null)
        {
            FirmwareControl = _remoteFirmwareControl;

            // Controller and virtual aid are only rebound, and protocol state only resynced, when
            // a live fitting exists; otherwise just the control is restored.
            if (LiveFittingInfo is { } fittingInfo)
            {
                MarketedHearingAidController = fittingInfo.MarketedHearingAidController;
                VirtualHearingAid = MarketedHearingAidController?.HearingAidController.VirtualHearingAid;

                await LastKnownProtocolCommandStateManager.SyncStateForReconnectionAsync().ConfigureAwait(false);
            }
        }

        return FirmwareControl != null;
    }

    public async Task ExitRemoteFittingAsync()
    {
        // Wait for any pending device write commands to get flushed too.
        await WaitForWriteIsCompletedAsync(1).ConfigureAwait(false);

        // Live mode is forced off and the status marked permanently disconnected before the
        // devices are dropped, so the disconnect is not treated as one to reconnect from.
        CommunicationsManager.ForceLiveDisconnectedMode(Side);
        DeviceConnectionManager.SetFittingConnectionStatus(FittingConnectionStatus.PermanentlyDisconnected);

        // Disconnect but do not dispose the remote FirmwareControl
        DisconnectDevices();
    }

    /// <summary>
    /// Precondition: the aid must already be disconnected; only then is the cached remote control
    /// disposed and forgotten, after which a restore is no longer possible.
    /// </summary>
    public void ClearCachedRemoteConnectionObjects()
    {
        if (FirmwareControl != null || DeviceConnectionManager.DeviceConnection != null)
        {
            throw new InvalidOperationException("Device is still connected. Aid should be disconnected before calling ClearCachedRemoteConnectionObjects method.");
        }

        if (_remoteFirmwareControl != null)
        {
            _remoteFirmwareControl.Dispose();
            _remoteFirmwareControl = null;
        }

        _remoteDeviceConnectionManager.ClearCachedRemoteDeviceConnection();
    }
    #endregion

    #region Communication Task/Task Runner Code
    /// <summary>
    /// Runs a custom set of reconnect tasks.
    /// For remote, we only need to disconnect the firmware control.
    /// </summary>
    protected override async Task PerformManagedReconnectionCommunicationsTasksAsync(bool isPermanentlyDisconnected)
    {
        // Acts only while the status is below PermanentlyDisconnected, so an aid already exited
        // from remote fitting gets no second disconnect message.
        if (FittingConnectionStatusProvider.FittingConnectionStatus < FittingConnectionStatus.PermanentlyDisconnected)
        {
            CommunicationsManager.ForceLiveDisconnectedMode(Side);
            // The message is skipped for permanent disconnects and device updates; the one-second
            // delay is followed by a check that the programmer connection still exists.
            if (!isPermanentlyDisconnected && !CommunicationsManager.FittingType.IsDeviceUpdate())
            {
                // Showing the alert message when the aid is to be disconnected by the unit. 
                await Task.Delay(1000);
                if (ProgrammerModel.HasProgrammerConnection) CommunicationsManager.ShowStandardDisconnectedMessage(Side.ToFittingSide());
            }
        }
    }

    public override Task RunReinitializeDeviceTaskAsync(bool isSoftwareShuttingDown)
    {
        // No need for reinitialize on remote
        return Task.CompletedTask;
    }

    protected override void UpdateWirelessIdentifyIfNecessary(TaskCreateFirmwareControl taskCreateFirmwareControl)
    {
        // Builds the identity from values read by the create-firmware-control task, since the
        // remote aid offers no live wireless identity object.
        WirelessIdentity = new DisconnectedWirelessIdentity
        {
            AidPairingId = taskCreateFirmwareControl.AidPairingId,
            BleMacAddress = taskCreateFirmwareControl.BluetoothMACAddress,
            NfmiAddress = taskCreateFirmwareControl.NFMIInstrumentAddress
        };

        SetLiveDeviceIdentity(LiveDeviceIdentity?.ProgrammableDevice, WirelessIdentity);
    }

    /// <summary>
    /// Starts listening for receiver change status events.
    /// </summary>
    /// <remarks>
    /// For remote, no need to do this, because this event is only monitored when connections are established and we don't bind until the firmware control is returned.
    /// </remarks>
    public override void StartListeningForReceiverChange()
    {
        // No need to do this for remote - this event is only monitored when connections are established and we don't bind until the firmware control is returned.
    }
    #endregion

    protected override void StopListeningForReceiverChange()
    {
        // No need to do this for remote - this event is only monitored when connections are established and we don't bind until the firmware control is returned.
    }

    /// <summary>
    /// Handles the device connection restored event when using WTA.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The event arguments.</param>
    private void DeviceConnectionManagerOnDeviceConnectionRestored(object? sender, RemoteConnectionRestoredEventArgs e)
    {
        // Another handler already set up this side, so nothing more is done.
        if (e.Handled)
        {
            return;
        }

        // only setup the device state machine if it's not running. This handles the second and subsequent devices connecting
        var deviceStateMachine = CommunicationsManager.ProgrammerStateMachine.DeviceStateMachines[Side];
        // A null or idle state machine gets a new one; a running one is left alone and the event
        // stays unhandled.
        if (deviceStateMachine?.IsExecuting != true)
        {
            CommunicationsManager.ProgrammerStateMachine.CreateDeviceStateMachineForRemoteFitting(Side);
            e.Handled = true;
        }
    }
}
