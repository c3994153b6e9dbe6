using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus.Remote;

namespace ProFit.Framework.Communications.State_Machines.Programmer_Status.States.Remote
{
    /// <summary>
    /// Blocks until a remote programmer connects, then moves on to reading its status.
    /// </summary>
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
            // Already connected: moves on directly without subscribing, so no event can be missed.
            if (StateMachine.ProgrammerModel.HasProgrammerConnection)
            {
                return Task.FromResult<ProgrammerState>(new GetRemoteProgrammerStatusState(StateMachine));
            }

            try
            {
                // The event is subscribed before the wait starts. A connection made between the
                // check above and this line would raise no event, so the wait would rely on
                // cancellation.
                StateMachine.ProgrammerModel.ProgrammerConnectionChanged += ProgrammerModel_ProgrammerConnectionChanged;
                _waitForProgrammerConnection = new AutoResetEvent(false);
                // This is a synchronous block on the calling thread, even though the method
                // returns a Task.
                WaitHandle.WaitAny(new WaitHandle []{_waitForProgrammerConnection, cancellationToken.WaitHandle });
                StateMachine.ProgrammerModel.ProgrammerConnectionChanged -= ProgrammerModel_ProgrammerConnectionChanged;

                // Returning null on cancellation ends the state machine.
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
            if (StateMachine.ProgrammerModel.HasProgrammerConnection)
            {
                _waitForProgrammerConnection.Set();
            }
        }

        #endregion

        #region Private data

        private AutoResetEvent _waitForProgrammerConnection;

        #endregion
    }
}
