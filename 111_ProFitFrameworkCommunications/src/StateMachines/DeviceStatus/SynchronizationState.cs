using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;
using Nito.AsyncEx;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    /// <summary>
    /// <see cref="SynchronizationState"/> is <see cref="DeviceStatusState"/> that represents the state when the application wait until all devices have
    /// been initialized in preparation of being paired.
    /// </summary>
    public class SynchronizationState : WirelessDeviceState
    {
        private CancellationTokenSource _synchronizationCancellationSource;
        private TimeSpan _timeoutDuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizationState"/> class.
        /// </summary>
        /// <param name="stateMachine">The <see cref="IWirelessDeviceStateMachine"/> that is using this <see cref="DeviceStatusState"/>.</param>
        public SynchronizationState(IWirelessDeviceStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        /// <summary>
        /// Enters the state asynchronously.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that allows this operation to be cancelled.</param>
        /// <returns>Returns a <see cref="Task{T}"/> that represents the asynchronous enter operation.</returns>
        public override async Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            // Only the first of the two devices to arrive waits here; the second passes straight
            // on.
            bool shouldWaitForSynchronization = false;

            // The lock makes the count check and the signal atomic, so two sides arriving together
            // cannot both see a count of 2.
            lock (StateMachine.DevicePairingSynchronizationEvent)
            {
                // A count of 2 means neither side has signalled yet, so this side is the first one
                // in.
                if (StateMachine.DevicePairingSynchronizationEvent.CurrentCount == 2)
                {
                    // this is the first device in, it should reset the event count and signal everyone else
                    StateMachine.DevicePairingSynchronizationEvent.Signal();
                    shouldWaitForSynchronization = true;
                    var reconnectionPlanManager = StateMachine.DeviceModel.GetDeviceModelComponent<IReconnectionPlanManager>();
                    // The reconnection plan's duration wins when set; otherwise the listed
                    // programmer types get 45 seconds and all others 15.
                    _timeoutDuration =
                        reconnectionPlanManager?.ReconnectionPlan?.ReconnectAttemptDuration ??
                        ((
                            DeviceModel.ProgrammerModel.ProgrammerInformation.ProgrammerType == ProgrammerType.ZenvaTec ||
                            DeviceModel.ProgrammerModel.ProgrammerInformation.ProgrammerType == ProgrammerType.WindowsBluetooth)
                            ? TimeSpan.FromSeconds(45)
                            : TimeSpan.FromSeconds(15));

                    // Created only by the first device; the second side passes a null source to
                    // its next state.
                    _synchronizationCancellationSource = new CancellationTokenSource();
                }
            }

            if (shouldWaitForSynchronization)
            {
                // The timer cancels the token source so the pending wait below ends with an
                // exception rather than hanging.
                var connectTimerCallback = new TimerCallback(
                    o =>
                        {
                            // signal the _synchronizationCancellationSource if the connect times out
                            // this is not enough to cancel however, canceling the token is required.
                            _synchronizationCancellationSource.Cancel();
                        });

                using (new ConnectTimer(StateMachine.CommUI, connectTimerCallback, _timeoutDuration))
                {
                    // Either the timeout or the caller's cancellation ends the wait.
                    using (var linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(_synchronizationCancellationSource.Token, cancellationToken))
                    {
                        try
                        {
                            // The wait completes once the other side signals the event after its
                            // own device is ready.
                            await StateMachine.DevicePairingSynchronizationEvent.WaitAsync(linkedCancellation.Token).ConfigureAwait(false);
                            return new SetWirelessPropertiesState(StateMachine);
                        }
                        catch
                        {
                            // Exception.  Exit and go back to NotConnected.
                            await StateMachine.AbortFittingAsync(null, false, false).ConfigureAwait(false);
                            // Null ends the state machine after the abort has returned the device
                            // to not connected.
                            return null;
                        }
                    }
                }
            }
            else if (OfficeSystemRoot.Instance.IsInOfflineMode && (StateMachine.CommunicationsManager.FittingType == FittingType.Normal ||
                     StateMachine.CommunicationsManager.FittingType == FittingType.SessionConnect || StateMachine.CommunicationsManager.FittingType == FittingType.SwapFit))
            {
                // Only fresh, session-connect and swap fittings in offline mode ask for patient
                // details.
                return new PromptForOfflinePatientDetailsState(StateMachine, _synchronizationCancellationSource);
            }
            else
            {
                return new CheckForReceiverChangeState(StateMachine, _synchronizationCancellationSource);
            }
        }
    }
}
