/*
 * Connects to hearing aids through a remote programmer before a remote fitting. EnterAsync fetches
 * the remote device information, which can be cancelled when the state machine stops, and checks
 * it. It applies the scanned programmer and its connection, updates the fitting side to the
 * supported side, and opens a ProFit wireless connection for each side. It then verifies each
 * aid's discovery data and stores each aid's BLE address as its live identity. A failed check, a
 * cancellation or any exception leads to CancelFittingState; success leads to
 * CanStartFittingState.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.DataAccess;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.DiscoveryData;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.RemoteDeviceConnection;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Interfaces;
using ProFitStringEnums;

namespace ProFit.Application.Main.StartFittingStateMachine.States;

public class EstablishRemoteConnectionState : StartFittingStateBase
{
    private readonly IFittingSideAccess _fittingSideAccess;
    /// <summary>
    /// Holds a value only while GetRemoteDevicesInformationAsync is waiting, so
    /// OnStateMachineStopped can cancel that wait; it is null at all other times.
    /// </summary>
    private CancellationTokenSource? _remoteFittingCancellationTokenSource;        

    private IRemoteDevicesInformationProvider RemoteDevicesInformationProvider => StateMachine.RemoteDevicesInformationProvider;

    public EstablishRemoteConnectionState(IStartFittingStateMachine stateMachine, IFittingSideAccess fittingSideAccess) : base(stateMachine)
    { 
        _fittingSideAccess = fittingSideAccess;            
    }

    public override async Task<StartFittingStateBase?> EnterAsync()
    {                    
        try
        {
            var (isCanceled, remoteDevicesInformation) = await GetRemoteDevicesInformationAsync().ConfigureAwait(false);
            // When the fetch was cancelled, the || short-circuits past the verification, so the
            // provider is not told about invalid information. Missing or unsupported information
            // is reported by VerifyRemoteDevicesInformation itself.
            if (isCanceled || !VerifyRemoteDevicesInformation(remoteDevicesInformation))
            {
                return StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>();
            }

            // Update the RP and its port to what is scanned - Remote Programming.
            if (StateMachine.ProgrammerModel.ProgrammerInformation is IRemoteProgrammerInformation remoteProgrammerInformation)
            {
                remoteProgrammerInformation.UpdateProgrammer(remoteDevicesInformation.RemoteProgrammer);
            }                              
            // This must run before EstablishProFitConnectionAsync, which reads
            // ProgrammerConnection to build each side's connection.
            StateMachine.ProgrammerModel.SetProgrammerConnection(remoteDevicesInformation.RemoteProgrammerConnection);

            // Update the device connection status
            var fittingConnectionStatus = remoteDevicesInformation.RemoteDeviceConnections.SupportedSide;
            await _fittingSideAccess.UpdateFittingSideAsync(fittingConnectionStatus, false).ConfigureAwait(false);

            // Restore the default reconnection plan since the remote device connection is a new connection.
            foreach (var side in fittingConnectionStatus.GetSingleSideIterator())
            {
                StateMachine.ActiveDeviceModels[side].GetDeviceModelComponent<IReconnectionPlanManager>().RestoreDefaultReconnectionPlan();
            }

            await EstablishProFitConnectionAsync(remoteDevicesInformation).ConfigureAwait(false);
            // Discovery reads each device's current connection, so the connections from the
            // previous step must already be in place.
            if (!await VerifyRemoteDevicesSupported().ConfigureAwait(false))
            {
                return StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>();
            }

            // This section is to run Reconnect after the remote information is obtained and has a new serial/port/mac address.
            StateMachine.ActiveDeviceModels.ForEach(deviceModel =>
            {
                deviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>().SetLiveDeviceIdentity(
                    null, 
                    new DisconnectedWirelessIdentity()
                    {
                        BleMacAddress = remoteDevicesInformation.RemoteDeviceConnections[deviceModel.Side].DeviceAddress
                    });                        
                          
                deviceModel.GetDeviceModelComponent<IReconnectionPlanManager>().RestoreDefaultReconnectionPlan();
            });

            return StateMachine.StateFactory.CreateStartFittingState<CanStartFittingState>();
        }
        catch (Exception ex)
        {
            Log.Error(nameof(EstablishRemoteConnectionState), "Unable to establish connection with remote devices.", ex);
            // The provider is told about invalid information only when the user did not cancel;
            // either way the run is cancelled. This catch also receives the
            // InvalidOperationException thrown for an unexpected discovery status.
            if (StateMachine.CancelStatus != CancelStatus.UserCanceled)
            {
                RemoteDevicesInformationProvider.HandleRemoteDevicesInvalidInformation();
            }
            return StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>();
        }
    }

    /// <summary>
    /// Cancels a remote-information fetch that is still pending, then does the normal stop
    /// handling. When no fetch is running, the field is null and nothing is cancelled.
    /// </summary>
    public override void OnStateMachineStopped()
    {
        _remoteFittingCancellationTokenSource?.Cancel();
        base.OnStateMachineStopped();
    }

    private async Task<(bool isCanceled, IRemoteDevicesInformation? remoteDevicesInformation)> GetRemoteDevicesInformationAsync()
    {
        IRemoteDevicesInformation? remoteDevicesInformation;
        bool isCanceled;

        // Cancellation is read inside the block, before the source is disposed. The field is then
        // cleared, so a later stop finds null rather than a disposed source.
        using (_remoteFittingCancellationTokenSource = new())
        {
            remoteDevicesInformation = await RemoteDevicesInformationProvider.GetRemoteDevicesInformationAsync(_remoteFittingCancellationTokenSource.Token).ConfigureAwait(false);
            isCanceled = _remoteFittingCancellationTokenSource.IsCancellationRequested;
        }
        _remoteFittingCancellationTokenSource = null;

        return (isCanceled, remoteDevicesInformation);            
    }

    /// <summary>
    /// For each applicable side of the current fitting side, builds a wireless connection from the
    /// programmer connection and that side's remote BLE connection, then hands it to that side's
    /// device connection manager.
    /// </summary>
    private async Task EstablishProFitConnectionAsync(IRemoteDevicesInformation remoteDevicesInformation)
    {
        await StateMachine.FittingSide.DoForApplicableSidesAsync(async side =>
        {   
            var bleConnection = remoteDevicesInformation.RemoteDeviceConnections[side];
            var proFitRemoteConnection = await StateMachine.ProgrammerModel.CreateFittingProFitWirelessConnectionAsync(StateMachine.ProgrammerModel.ProgrammerConnection, bleConnection, false).ConfigureAwait(false);
            await StateMachine.ActiveDeviceModels[side].DeviceConnectionManager.UpdateConnectionAsync(proFitRemoteConnection).ConfigureAwait(false);
        }).ConfigureAwait(false);           
    }

    private bool VerifyRemoteDevicesInformation(IRemoteDevicesInformation? remoteDevicesInformation)
    {
        // Rejects null information, null connections or a supported side of None. In each case it
        // logs a warning and notifies the provider before returning false.
        if (remoteDevicesInformation?.RemoteDeviceConnections is not {} remoteDevicesConnection || 
            (remoteDevicesConnection.SupportedSide == FittingSide.None))
        {
            Log.Warn(nameof(EstablishRemoteConnectionState), "Remote devices are not detected.", null);
            RemoteDevicesInformationProvider.HandleRemoteDevicesInvalidInformation();
            return false;
        }
        return true;
    }

    private async Task<bool> VerifyRemoteDevicesSupported()
    {
        // Verify the RIC version and Test mode
        var discoveryDataFactory = new WirelessAidDiscoveryDataFactory();
        var instrumentConfigurationProvider = NGDataUtils.RepositoryContainer.GetRepository<IInstrumentConfigurationProvider>();
        // Discovery data is created concurrently for every active device over its current
        // connection. If any task faults, WhenAll throws and the catch in EnterAsync cancels the
        // run.
        var discoveryDataTasks = StateMachine.ActiveDeviceModels.Select(d => discoveryDataFactory.CreateRemoteDiscoveryDataAsync(d.DeviceConnectionManager.DeviceConnection, instrumentConfigurationProvider)).ToList();

        await Task.WhenAll(discoveryDataTasks).ConfigureAwait(false);

        // Only the first unsuccessful result, in device order, is reported. RicVersionUnsupported
        // and TestMode map to translated messages; any other status throws, and the exception
        // reaches the catch in EnterAsync.
        if (discoveryDataTasks.Select(t => t.Result).FirstOrDefault(x => x.DiscoveryStatus != AidDiscoveryStatus.Success) is { } discoveryData)
        {
            string? errorMessage = discoveryData.DiscoveryStatus switch
            {
                AidDiscoveryStatus.RicVersionUnsupported => UITranslator.GetString(ProFitStringKeys.KEY_FFD_RP_FITTING_RP_RIC_VERSION_NOT_AVAILABLE),
                AidDiscoveryStatus.TestMode => UITranslator.GetString(ProFitStringKeys.KEY_FFD_RP_FITTING_RP_AID_NOT_IN_APPLICATION_MODE),
                _ => throw new InvalidOperationException($"Unexpected discovery status: {discoveryData.DiscoveryStatus}")
            };
            CommUI.ShowRemoteProgrammingError(errorMessage);
            return false;
        }
        return true;
    }
}
