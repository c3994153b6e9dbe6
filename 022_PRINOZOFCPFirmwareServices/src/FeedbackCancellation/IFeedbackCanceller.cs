/*
 * Runs feedback-cancellation initialization and reports progress through an event. It also exposes
 * the initialized state and resets static filters or all related parameters.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation;

public interface IFeedbackCanceller
{
    /// <summary>
    /// Only the token and treatAsRetry are required. Omitted options assume a directional mic, no
    /// inward-facing mic and an unknown side.
    /// </summary>
    Task<FeedbackCancellationResult> ExecuteAsync(CancellationToken cancellationToken, bool treatAsRetry, bool hasDirectionalMic = true, bool hasInwardFacingMic = false, Side side = Side.Unknown);

    event EventHandler<FeedbackCancellationProgressEventArgs> ProgressChanged;

    FeedbackCancellationInitialized Initialized { get; }

    Task ResetStaticFiltersAsync(bool commitChanges = true);

    Task<DigitalInstrumentValues> ResetAllFeedbackCancellationParameters(
        bool feedbackCancellationAttempted,
        bool commitChanges = true);
}
