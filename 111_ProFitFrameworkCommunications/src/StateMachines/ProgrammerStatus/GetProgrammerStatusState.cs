using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;

namespace ProFit.Framework.Communications.StateMachines.ProgrammerStatus
{
    public class GetProgrammerStatusState : ProgrammerState
    {
        public GetProgrammerStatusState(ProgrammerStateMachine stateMachine) : base(stateMachine)
        {
        }

        /// <summary>
        /// A passed check waits and checks again; no connection at all goes to a reconnect; a
        /// failed check or an exception goes to Disconnected, unless cancelled.
        /// </summary>
        public override async Task<ProgrammerState> EnterAsync(CancellationToken cancellationToken)
        {
            var programmerModel = StateMachine.ProgrammerModel;

            try
            {
                if (programmerModel.HasProgrammerConnection)
                {
                    var getStatusTask = new TaskVerifyProgrammerConnected();

                    // Since it's a queued task, it is guaranteed to have the result.
                    await StateMachine.CommunicationsManager.TaskRunner.ExecuteTaskAsync(getStatusTask, cancellationToken).ConfigureAwait(false);

                    if (getStatusTask.Result)
                    {
                        return new DelayBeforePingProgrammerState(StateMachine);
                    }

                    // If the we could not verify the connection, fall through to below so we can open the programmer connection
                }
                else
                {
                    return new ConnectToProgrammerState(StateMachine, false);
                }
            }
            catch (Exception e)
            {
                ProgrammerStateUtilities.CheckForNoahlinkSoftwareException(e, StateMachine, GetType());
                Log.Warn("GetStatusProgrammerState exception", e);
            }

            // If we make it here, there was a problem
            return cancellationToken.IsCancellationRequested ? null : new DisconnectedProgrammerState(StateMachine);
        }
    }
}
