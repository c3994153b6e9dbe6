/*
 * Processes initialization results through the adapter and returns a bool; diagnostics may be
 * omitted and then default to null.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies;

public interface IProcessFeedbackCancellationResultsStrategy<T>
{
    Task<bool> ProcessInitializationResultsAsync(IProcessFeedbackCancellationResultsAdapter<T> adapter,
        IFBCDiagnosticData diagnostics = null);
}
