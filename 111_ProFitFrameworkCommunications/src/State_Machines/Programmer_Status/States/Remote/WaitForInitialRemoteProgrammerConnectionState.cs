/*
 * Holds the remote programmer status machine until a programmer connection exists, then moves it
 * to the state that reads remote programmer status. EnterAsync returns at once when a connection
 * already exists. Otherwise it creates an auto-reset event, subscribes a handler that sets it when
 * the model reports a connection, and waits on that event or the cancellation token's handle. The
 * wait blocks the calling thread, and the event is disposed in the finally block whatever the
 * outcome.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus.Remote;

namespace ProFit.Framework.Communications.State_Machines.Programmer_Status.States.Remote
{
    public class WaitForInitialRemoteProgrammerConnectionState : ProgrammerState
    {
        #region Constructor

        public WaitForInitialRemoteProgrammerConnectionState(ProgrammerStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        #endregion

        #region Overrides

        public override Task<ProgrammerState> EnterAsync(CancellationToken cancellationToken)
        {
            if (StateMachine.ProgrammerModel.HasProgrammerConnection)
            {
                return Task.FromResult<ProgrammerState>(new GetRemoteProgrammerStatusState(StateMachine));
            }

            try
            {
                // The event is subscribed before the wait starts, and the connection is checked
                // again after it, so a connection made since the check above is not missed.
                _waitForProgrammerConnection = new AutoResetEvent(false);
                StateMachine.ProgrammerModel.ProgrammerConnectionChanged += ProgrammerModel_ProgrammerConnectionChanged;
                if (!StateMachine.ProgrammerModel.HasProgrammerConnection)
                {
                    // WaitAny returns on whichever handle signals first; cancellation is told
                    // apart afterwards by checking the token, not by the returned index.
                    WaitHandle.WaitAny(new WaitHandle []{_waitForProgrammerConnection, cancellationToken.WaitHandle });
                }
                // Unsubscribing before the finally block disposes the event means later connection
                // changes no longer reach this handler.
                StateMachine.ProgrammerModel.ProgrammerConnectionChanged -= ProgrammerModel_ProgrammerConnectionChanged;

                return cancellationToken.IsCancellationRequested
                    ? Task.FromResult<ProgrammerState>(null)
                    : Task.FromResult<ProgrammerState>(new GetRemoteProgrammerStatusState(StateMachine));
            }
            finally
            {
                _waitForProgrammerConnection?.Dispose();
            }
        }

        #endregion

        #region Event handlers

        private void ProgrammerModel_ProgrammerConnectionChanged(object sender, EventArgs e)
        {
            // The event fires on every change; a change that leaves no connection does not release
            // the wait.
            if (StateMachine.ProgrammerModel.HasProgrammerConnection)
            {
                _waitForProgrammerConnection.Set();
            }
        }

        #endregion

        #region Private data

        /// <summary>
        /// Lives for one EnterAsync call only; the handler uses it, so it is assigned before the
        /// handler is subscribed.
        /// </summary>
        private AutoResetEvent _waitForProgrammerConnection;

        #endregion
    }
}
