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
    public class WiredCreateHACState : WiredDeviceState
#pragma warning restore SA1600 // ElementsMustBeDocumented
    {

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WiredCreateHACState" /> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        public WiredCreateHACState(IWiredDeviceStateMachine stateMachine)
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
            var connectionActivityReporter = DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>();
            try
            {
                connectionActivityReporter.SetReadInProgress(true);
                // Used on first connection, so any failure aborts the whole fitting instead of
                // retrying.
                await DeviceModel.CreateMHACAsync().ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation stops the machine without aborting the fitting.
                return null;
            }
            catch (Exception ex)
            {
                Log.Error(Invariant($"{DeviceModel.LoggingIdentity}: Exception when creating the HAC."), ex);
                await StateMachine.AbortFittingAsync(ex, false, DeviceModel.HasUserBeenNotifiedOfFailedInitializationState).ConfigureAwait(false);
                return null;
            }
            finally
            {
                // Cleared on every path, including abort and cancellation.
                connectionActivityReporter.SetReadInProgress(false);
            }

            return new DelayBeforeNextWiredState(StateMachine);
        }
        #endregion
    }
}
