/*
 * Asks whether a reconnection for one fitting side should be tried again, given whether this is
 * the initial attempt and a cancellation token.
 */
namespace ProFit.Framework.Communications
{
    using System.Threading;
    using ProFit.Framework.Components;
    public interface IDefaultReconnectionPlanRetryHandler
    {
        bool ShouldRetryReconnection(
            bool isInitialAttempt,
            FittingSide side,
            CancellationToken cancellationToken);
    }
}
