/*
 * Passes a user's retry-or-cancel choice to the code that waits on the event given at
 * construction. The choice is recorded in UserApprovedRetry, and the event is signalled only while
 * the token is not cancelled.
 */
using System.Threading;

namespace ProFit.Application.Main
{
    internal class CommunicationsRecoveryManagerRetryState
    {
        private AutoResetEvent _endRecoveryEvent;
        private readonly CancellationToken _cancellationToken;

        public CommunicationsRecoveryManagerRetryState(AutoResetEvent endRecoveryEvent, CancellationToken cancellationToken)
        {
            _endRecoveryEvent = endRecoveryEvent;
            _cancellationToken = cancellationToken;
        }

        public bool UserApprovedRetry { get; private set; }

        public void HandleRecoveryAttempt(bool isCancelledByUser)
        {
            UserApprovedRetry = !isCancelledByUser;

            if (!_cancellationToken.IsCancellationRequested && _endRecoveryEvent != null)
            {
                _endRecoveryEvent.Set();
                // Dropping the handle means the event is set at most once; later calls only
                // overwrite the recorded choice.
                _endRecoveryEvent = null;
            }
        }
    }
}
