/*
 * Holds the device state machine until one of two things happens. If the feature-changed event
 * fires, the next state is WirelessWriteState. If the device connection changes, the next state is
 * a reconnect state for a Zenrovio remote-fitting programmer and WirelessDeviceDisconnectedState
 * otherwise. A cancelled wait returns null, and the connection handler is detached on every exit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    public class DelayBeforeNextWirelessState : WirelessDeviceState
    {
        /// <summary>
        /// Continuations run asynchronously, so the connection-changed handler does not run the
        /// awaiting state code inline.
        /// </summary>
        private readonly TaskCompletionSource<WirelessDeviceState> _result = new TaskCompletionSource<WirelessDeviceState>(TaskCreationOptions.RunContinuationsAsynchronously);

        public DelayBeforeNextWirelessState(IWirelessDeviceStateMachine stateMachine)
            : base(stateMachine)
        {

        }

        public async override Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            // Subscribed before waiting so a change during the wait is caught; the finally
            // detaches it.
            DeviceModel.DeviceConnectionManager.DeviceConnectionChanged += OnConnectionChanged;

            try
            {
                using (var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    var completedTask = await Task.WhenAny(
                        StateMachine.FeatureChangedEvent.WaitAsync(linkedToken.Token),
                        _result.Task).ConfigureAwait(false);

                    // Shuts down whichever wait lost. TrySetCanceled does nothing if a result is
                    // already set, and cancelling the linked token ends the pending feature wait.
                    _result.TrySetCanceled();
                    linkedToken.Cancel();

                    if (completedTask != _result.Task)
                    {
                        // Awaiting the finished wait rethrows its cancellation, which the catch
                        // turns into null.
                        await completedTask.ConfigureAwait(false);
                        return new WirelessWriteState(StateMachine);
                    }

                    return await _result.Task.ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            finally
            {
                DeviceModel.DeviceConnectionManager.DeviceConnectionChanged -= OnConnectionChanged;
            }
        }

        private void OnConnectionChanged(
            object sender,
            EventArgs e)
        {
            // TrySetResult keeps only the first connection change; later ones are ignored.
            _result.TrySetResult(
                StateMachine.ProgrammerModel.IsZenrovioRemoteFittingProgrammer ?
                    new RemoteFittingReestablishConnectionState(StateMachine) :
                    new WirelessDeviceDisconnectedState(StateMachine));
        }
    }
}
