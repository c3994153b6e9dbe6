/*
 * Handles loss of the programmer: it marks status NotConnected, stops both device state machines,
 * stops discovery and clears the programmer connection. Only when live fitting is active on either
 * side does it re-verify each live device, force live-disconnected mode and ask the user whether
 * to retry; a Yes starts a recovery attempt through ConnectToProgrammerState.
 */
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.CommunicationsManagers;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;

namespace ProFit.Framework.Communications.StateMachines.ProgrammerStatus
{
    public class DisconnectedProgrammerState : ProgrammerState
    {
        public DisconnectedProgrammerState(ProgrammerStateMachine stateMachine) : base(stateMachine)
        {
        }

        public override async Task<ProgrammerState> EnterAsync(CancellationToken cancellationToken)
        {
            StateMachine.ProgrammerStatus = ProgrammerConnectionStatus.NotConnected;

            // Device state machines are stopped and waited for before the connection is cleared
            // below.
            StateMachine.StopDeviceStateMachines();

            // We need to disconnect any channels there might be still in the programmer so that the programmer is disconnected.
            await StateMachine.CommunicationsManager.StopAllDiscoveryAsync().ConfigureAwait(false);

            StateMachine.ProgrammerModel.SetProgrammerConnection(null);

            if (StateMachine.CommunicationsManager.IsLiveFittingActiveForEitherSide())
            {
                foreach (var deviceModel in StateMachine.ProgrammerModel.DeviceModels)
                {
                    if (deviceModel.IsInLiveFitting)
                    {
                        await deviceModel.InstrumentConnectionStatusProvider.VerifyInstrumentConnectionStatusAsync(true).ConfigureAwait(false);
                    }

                    // Runs for every device model, including those not in live fitting.
                    StateMachine.CommunicationsManager.ForceLiveDisconnectedMode(deviceModel.Side, false);
                }

                if (StateMachine.CommunicationsUI.DisplayProgrammerFailure(
                        StateMachine.ProgrammerModel.ProgrammerInformation.DisplayName, true) == Shared.Framework.MVVM.DialogResult.Yes)
                {
                    return new ConnectToProgrammerState(StateMachine, true);
                }

                // When the user declines during a firmware update, each applicable side is put in
                // permanent live-disconnected mode before the run ends with null.
                if (StateMachine.CommunicationsManager.FittingType == FittingType.UpdateFirmware)
                {
                    await StateMachine.CommunicationsManager.FittingSide.DoForApplicableSidesAsync(side =>
                            StateMachine.CommunicationsManager.ForcePermanentLiveDisconnectedModeAsync(side)).ConfigureAwait(false);
                }

                return null;
            }

            return null;
        }
    }
}
