using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Configuration;
using static System.FormattableString;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{

#pragma warning restore SA1600 // ElementsMustBeDocumented

    /// <summary>
    /// The public state that detects the device if it hasn't previously been detected.
    /// </summary>
    /// <seealso cref="ProFit.Framework.Communications.StateMachines.DeviceStatus.WiredDeviceState" />
    public class GetWiredProgrammableDeviceIfNeededState : WiredDeviceState
#pragma warning restore SA1600 // ElementsMustBeDocumented
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GetWiredProgrammableDeviceIfNeededState" /> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        public GetWiredProgrammableDeviceIfNeededState(IWiredDeviceStateMachine stateMachine)
            : base(stateMachine)
        {
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Enters the state.
        /// </summary>
        /// <returns>
        /// The state that should be entered next.  A <see langword="null" /> value should be returned if no further state
        /// transitions are necessary.
        /// </returns>
        /// <exception cref="System.Exception">If an issue occurs connecting to the hearing aid.</exception>
        [SuppressMessage("Microsoft.Design", "CA1031. The exception is handled in the StateMachine", Justification = "The exception is handled in the StateMachine")]
        public override async Task<IWiredDeviceState> EnterAsync(CancellationToken cancellationToken)
        {

            // A null return ends the state transitions, so cancellation or a missing task runner
            // stops polling.
            if (cancellationToken.IsCancellationRequested || TaskRunner == null)
            {
                return null;
            }

            var taskDetectProgrammableDevice = new TaskDetectWiredDevices(StateMachine.Dormerex2Side);
            try
            {
                Log.Debug(Invariant($"Attempting to detect device on {StateMachine.Side}"), null);
                // Cancellation surfaces as OperationCanceledException and is caught below, which
                // returns null.
                var found = await TaskRunner.ExecuteTaskAsync(taskDetectProgrammableDevice, cancellationToken).ConfigureAwait(false);
                if (found && taskDetectProgrammableDevice.Result != null)
                {
                    Log.Debug(Invariant($"Device detected on {StateMachine.Side}"), null);

                    // The detected device is passed on so the next state connects to it instead of
                    // the one in the live identity.
                    return new EstablishWiredConnectionState(StateMachine, taskDetectProgrammableDevice.Result);
                }
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception ex)
            {
                // Detection errors are logged and treated like "not found", so polling continues.
                Log.Error(ex.Message, ex);
            }

#pragma warning disable SA1122 // UseStringEmptyForEmptyStrings
            // wait before the next device detection
            await Task.Delay(AppConfigSettings.AudiologyCommunicationsPollingIntervalInMs, cancellationToken).ConfigureAwait(false);
            // Each poll creates a new instance of this same state, so detection repeats until a
            // device is found or the token is cancelled.
            return new GetWiredProgrammableDeviceIfNeededState(StateMachine);
#pragma warning restore SA1122 // UseStringEmptyForEmptyStrings
        }
        #endregion
    }
}
