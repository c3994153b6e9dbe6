/*
 * Polls for a programmable device on one side of the wired connection. EnterAsync runs a detection
 * task through the shared task runner, and a successful task with a result leads to the
 * connection-establishing state carrying that result. On an exception, a failed task or an empty
 * result, any previously known device is forgotten and its discovery data cleared. After the
 * configured polling interval the state returns a fresh copy of itself, so detection repeats.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus.Remote;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using ProFit.Framework.Configuration;

namespace ProFit.Framework.Communications.StateMachines.WiredDiscovery
{
    public class DetectWiredDeviceState : WiredDiscoveryState
    {
        #region Constructor

        public DetectWiredDeviceState(IWiredDiscoveryStateMachineWithDeviceData stateMachine)
            : base(stateMachine)
        {
        }

        #endregion

        #region IWiredDiscoveryState methods

        public override async Task<IWiredDiscoveryState> EnterAsync(CancellationToken cancellationToken)
        {
            // Without a task runner no detection can run, so the machine is given no next state.
            if (cancellationToken.IsCancellationRequested || TaskRunner == null)
            {
                return null;
            }

            var task = new TaskDetectWiredDevices(StateMachine.Side);

            // Detect programmable device
            try
            {
                Log.Debug(nameof(DetectWiredDeviceState),
                    System.FormattableString.Invariant($"Attempting to detect device on {StateMachine.Side}"));
                await TaskRunner.ExecuteTaskAsync(task, cancellationToken).ConfigureAwait(false);
                if (task.Status == CommunicationsTaskStatus.SuccessfullyCompleted && task.Result != null)
                {
                    Log.Debug(nameof(DetectWiredDeviceState), System.FormattableString.Invariant($"Device detected on {StateMachine.Side}"));
                    return new EstablishWiredConnectionState(StateMachine, task.Result);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from detection are logged and then treated like an absent device, so
                // polling carries on.
                Log.Error(nameof(DetectWiredDeviceState),ex.Message, ex);
            }

            // If a device was not found, yet the last known device still exists, then explicitly remove it
            if (StateMachine.CurrentProgrammableDevice != null)
            {
                Log.Debug(nameof(DetectWiredDeviceState), System.FormattableString.Invariant($"Unknown device removed on {StateMachine.Side}") );

                // Passing null clears the stored discovery data for this side before the device
                // reference is dropped.
                StateMachine.CommunicationsManager.SetWiredAidDiscoveryData(StateMachine.Side, null);
                StateMachine.CurrentProgrammableDevice = null;
            }

            // No device found, so remain in this state, but delay before trying again
            await Task.Delay(AppConfigSettings.AudiologyCommunicationsPollingIntervalInMs, cancellationToken).ConfigureAwait(false);
            // The delay above throws on cancellation, so a new instance is returned only after a
            // full polling interval; each retry is a new state object rather than a loop inside
            // this method.
            return new DetectWiredDeviceState(StateMachine);
        }

        #endregion
    }
}
