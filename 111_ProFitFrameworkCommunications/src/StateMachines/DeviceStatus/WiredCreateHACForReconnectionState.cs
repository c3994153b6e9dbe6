using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;
using static System.FormattableString;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{

#pragma warning restore SA1600 // ElementsMustBeDocumented

    /// <summary>
    /// <see cref="IWiredDeviceState" />
    /// </summary>
    /// <seealso cref="ProFit.Framework.Communications.StateMachines.DeviceStatus.WiredDeviceState" />
    public class WiredCreateHACForReconnectionState : WiredDeviceState
#pragma warning restore SA1600 // ElementsMustBeDocumented
    {

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WiredCreateHACForReconnectionState" /> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        public WiredCreateHACForReconnectionState(IWiredDeviceStateMachine stateMachine)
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
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "All exceptions need to be handled to allow the state machine to handle the disconnect.")]
        public override async Task<IWiredDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            // The read-in-progress flag is cleared in finally on every path, including
            // cancellation.
            var connectionActivityReporter = DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>();
            try
            {
                connectionActivityReporter.SetReadInProgress(true);
                // Only reached when reconnecting during a live fitting, so failures mark the aid
                // disconnected instead of aborting the fitting.
                await DeviceModel.CreateMHACAsync().ConfigureAwait(false);

                // The recovery message is shown once, and only after the controller has been
                // recreated.
                if (StateMachine.NotifyIfRecoveredFromDisconnect)
                {
                    StateMachine.CommUI.DisplayRecoverySucceeded(StateMachine.Side);
                    StateMachine.NotifyIfRecoveredFromDisconnect = false;
                }

                connectionActivityReporter.SetReadInProgress(false);
                connectionActivityReporter.UpdateFittingConnectionStatus(FittingConnectionStatus.ConnectedInFitting);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception ex)
            {
                Log.Error(Invariant($"{DeviceModel.LoggingIdentity}: Exception when re-creating the HAC."), ex);
                // The fitting continues in disconnected mode, which lets the reconnection plan try
                // again.
                connectionActivityReporter.UpdateFittingConnectionStatus(FittingConnectionStatus.LiveDisconnectedMode);
            }
            finally
            {
                connectionActivityReporter.SetReadInProgress(false);
            }

            return new DelayBeforeNextWiredState(StateMachine);
        }
        #endregion
    }
}
