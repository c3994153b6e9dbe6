using PRINOZO.Common.ComponentFramework;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.FeedbackCanceller
{
    /// <summary>
    /// Feedback canceller operations that can be run as part of a larger process.
    /// </summary>
    public interface IFeedbackCancellerSubroutines
    {
        /// <summary>
        /// Adjusts only the sides included in onSide.
        /// </summary>
        void AutoAdjustIfNecessary(FittingSide onSide);

        /// <summary>
        /// Clears the feedback canceller on the given sides; await the task before reading the new
        /// state.
        /// </summary>
        Task ClearFeedbackCancellerAsync(FittingSide onSide);

        /// <summary>
        /// Tracks TalnoMex data for the given side until the transaction is disposed or the token is
        /// cancelled.
        /// </summary>
        DisposableTransaction CreateTalnomexDataTrackingTransaction(FittingSide fbcOperationSide, CancellationToken cancelToken);
    }
}
