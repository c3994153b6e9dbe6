using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.UnhandledExceptions;
using static System.FormattableString;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    /// <summary>
    /// A state used when attempting to write to the hearing aid during a fitting.
    /// </summary>
    public class WiredWriteState : WiredDeviceState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WiredWriteState"/> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        public WiredWriteState(IWiredDeviceStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        /// <summary>
        /// Enters the state.
        /// </summary>
        /// <returns>
        /// The state that should be entered next.  A <see langword="null" /> value should be returned if no further state
        /// transitions are necessary.
        /// </returns>
        public override async Task<IWiredDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested) return null;
            var connectionActivityReporter = DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>();
            try
            {
                connectionActivityReporter.SetWriteInProgress(true);
                // Values are read back after a write only in a fitting session that does not
                // refresh the context manually.
                bool readAfterWrite = StateMachine.CommUI.IsInFittingSession &&
                                      !StateMachine.StateMachineFittingServices.ManualRefreshContextWhenCommittingChanges;
                // The keys are captured before the write so that exactly those parameters are
                // marked complete afterwards.
                var parameterIdentifiers = ((InstrumentValues)DeviceModel.MarketedHearingAidController.HearingAidController.GetPendingParameterValues()).Keys;
                var task = new TaskWriteChanges(StateMachine.Dormerex2Side, readAfterWrite);

                // Scenario: User attempts to write during a system test.
                // The System Test can lock a thread for a significant amount of time so the write task needs to cancel
                await TaskRunner.ExecuteTaskAsync(task, cancellationToken).ConfigureAwait(false);
                // The task records an aborted or disconnected failure in its Exception property
                // instead of throwing; it is rethrown so the catch below handles it.
                if (task.Exception != null)
                {
                    throw task.Exception;
                }

                // Reached only when the write task did not fail.
                ParameterWriteMonitor.SetCompleted(parameterIdentifiers);

                return new DelayBeforeNextWiredState(StateMachine);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception ex)
            {
                Log.Error(Invariant($"{DeviceModel.LoggingIdentity}: Exception when writing to the hearing aid."), ex);
                // Determine if the hearing aid is still connected.
                bool deviceIsConnected;
                try
                {
                    // Failed writes are separated from dropped aids by checking the connection
                    // status again.
                    deviceIsConnected = (await DeviceModel.InstrumentConnectionStatusProvider.VerifyInstrumentConnectionStatusAsync(true).ConfigureAwait(false)).IsConnected();
                }
                catch (Exception innerEx)
                {
                    // Assume the aid is disconnected when an exception occurs
                    // and do not rely on the exception to determine connection state.
                    Log.Error("Exception reading connections status", innerEx);
                    deviceIsConnected = false;
                }



                if (deviceIsConnected)
                {
                    // Allow fitters to continue working if the aid is still there.
                    UnhandledExceptionManager.Instance.HandleUnhandledException(ex, nameof(this.EnterAsync));
                    // The error is reported but the fitting continues with the aid still attached.
                    return new DelayBeforeNextWiredState(StateMachine);
                }

                // Handle the issue if the hearing aid really is disconnected.
                connectionActivityReporter.UpdateFittingConnectionStatus(FittingConnectionStatus.LiveDisconnectedMode);
            }
            finally
            {
                connectionActivityReporter.SetWriteInProgress(false);
            }

            // Only reached when the aid is no longer connected; false means recovery uses the
            // recorded device identity.
            return new WiredDeviceDisconnectedState(StateMachine, false);
        }
    }
}
