/*
 * Executes through the retry adapter under a cancellation token and returns a
 * FeedbackCancellationResult.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies;

public interface IRetryStrategy<T>
{
    Task<FeedbackCancellationResult> ExecuteAndRetryOnErrorAsync(IRetryAdapter<T> adapter, CancellationToken cancellationToken);
}
