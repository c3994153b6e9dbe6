/*
 * Base for states that wait one configured polling interval before checking the programmer again.
 * EnterAsync sleeps for AppConfigSettings.AudiologyCommunicationsPollingIntervalInMs milliseconds,
 * then lets the subclass pick the next state and tells it whether the token was cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Configuration;

namespace ProFit.Framework.Communications.StateMachines.ProgrammerStatus
{
    public abstract class BaseDelayBeforePingProgrammerState : ProgrammerState
    {
        protected BaseDelayBeforePingProgrammerState(ProgrammerStateMachine stateMachine) : base(stateMachine)
        {
        }

        protected abstract ProgrammerState GetNextProgrammerState(bool isCancelled);

        public override async Task<ProgrammerState> EnterAsync(CancellationToken cancellationToken)
        {
            var time = TimeSpan.FromMilliseconds(AppConfigSettings.AudiologyCommunicationsPollingIntervalInMs);
            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            // Don't is.RunWithContinuation this line else it will have errors if the function is canceled for any reason
            try
            {
                await Task.Delay(time, cancellationToken).ConfigureAwait(false);
            }
            catch
            { }

            // Cancellation during the delay is swallowed above, so the subclass sees it only
            // through this flag.
            return GetNextProgrammerState(cancellationToken.IsCancellationRequested);
        }
    }
}
