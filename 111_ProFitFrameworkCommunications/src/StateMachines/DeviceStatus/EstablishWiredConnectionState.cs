using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Configuration;
using ProFit.Framework.UnhandledExceptions;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{

#pragma warning restore SA1600 // ElementsMustBeDocumented

    /// <summary>
    /// The public state that tries to establish a wired connection with the hearing aid.
    /// </summary>
    /// <seealso cref="ProFit.Framework.Communications.StateMachines.DeviceStatus.WiredDeviceState" />
    public class EstablishWiredConnectionState : WiredDeviceState
#pragma warning restore SA1600 // ElementsMustBeDocumented
    {
        /// <summary>
        /// Set only when a previously detected device is handed over; when null, the live device
        /// identity from the device model configuration is used instead.
        /// </summary>
        private readonly IProgrammableDevice _programmableDevice;

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EstablishWiredConnectionState" /> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        /// <param name="programmableDevice">The previously detected device to use for reconnecting.</param>
        public EstablishWiredConnectionState(IWiredDeviceStateMachine stateMachine, IProgrammableDevice programmableDevice = null)
            : base(stateMachine)
        {
            _programmableDevice = programmableDevice;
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
            // A null return ends the state transitions, so a cancelled request or a missing task
            // runner stops the machine instead of polling.
            if (cancellationToken.IsCancellationRequested || TaskRunner == null)
            {
                return null;
            }

            try
            {
                var deviceModelConfiguration = this.DeviceModel.GetDeviceModelComponent<IDeviceModelConfiguration>() ;
                // The device handed to the constructor wins over the one recorded in the live
                // device identity.
                var programmableDevice = _programmableDevice ?? deviceModelConfiguration.LiveDeviceIdentity.ProgrammableDevice;

                // With no device to connect to, wait one second and go back to detection, so
                // detection is not retried in a tight loop.
                if (programmableDevice == null)
                {
                    await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
                    return new GetWiredProgrammableDeviceIfNeededState(StateMachine);
                }

                // This should always succeed if the state is being entered unless there is some race condition.
                // The caller (usually GetWiredProgrammableDeviceIfNeededState) should make sure a device is connected.
                var taskConnectToDevice = new TaskConnectToDevice(this.DeviceModel.Side, programmableDevice);

                var didExecute = await TaskRunner.ExecuteTaskAsync(taskConnectToDevice, cancellationToken).ConfigureAwait(false);
                // A task that did not run, or ran with no result, falls through to the retry or
                // disconnect handling below.
                if (didExecute && taskConnectToDevice.Result != null)
                {
                    // create the protocol
                    var  wiredDeviceConnection = taskConnectToDevice.Result as IWiredDeviceConnection;
                    // The new connection is registered with the connection manager before its
                    // protocol is checked, so the manager holds it even when no protocol was
                    // created.
                    var connection = await this.StateMachine.ProgrammerModel.CreateProFitWiredConnectionAsync(wiredDeviceConnection);
                    await DeviceModel.DeviceConnectionManager.UpdateConnectionAsync(connection).ConfigureAwait(false);

                    // Configuration needs a protocol; without one the state falls through to the
                    // retry or disconnect handling below.
                    if (connection.Protocol != null)
                    {
                        return new WiredConfigureExistingConnectionState(this.StateMachine, (IProFitWiredDeviceConnection)connection, null);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the machine without a further state.
                return null;
            }
            catch (WiredDeviceI2CNackException)
            {
                // This could happen with multiple aids connected, but an aid whose battery has been removed
                // or with a multi-channel sound processor.  A supported sound processor will have
                // more than one device located at the address.
                // Until something can be implemented to examine the device information, just do nothing.
                // If something better comes along, this can be replaced.
            }
            catch (Exception ex)
            {
                // Other failures are only logged; the state then takes the same retry or
                // disconnect path as a failed connect.
                Log.Error(ex.Message, ex);
            }

            // the device was not detected so there is no point in trying to continue, but
            // don't stop polling just yet in case something can be learned later
            if (_programmableDevice != null)
            {
                // A device found by detection goes back to detection after a one-second pause;
                // only a device taken from the live identity ends in the disconnected state.
                await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
                return new GetWiredProgrammableDeviceIfNeededState(StateMachine);
            }
#pragma warning restore SA1122 // UseStringEmptyForEmptyStrings
            // Passing false means the disconnected state will recover from the recorded device
            // identity rather than by detecting a programmer again.
            return new WiredDeviceDisconnectedState(StateMachine, false);
        }
        #endregion
    }
}
