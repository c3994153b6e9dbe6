using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using ProFit.Application.FittingLogicCore.Managers;

namespace ProFit.Application.FittingLogicCore.AutoFit
{
    /// <summary>
    /// Cache of AutoFit results kept per side. Reads go through GetSideInfo and writes through the
    /// SafeUpdate methods, so that every change raises SidesUpdated.
    /// </summary>
    public interface IAutoFitResultCache
    {
        /// <summary>
        /// Event raised when any side of this cache is updated.
        /// </summary>
        event EventHandler<FittingSideValueChangedEventArgs<IReadOnlyPair<AdaptedAutoFitResult>>> SidesUpdated;

        /// <summary>
        /// Anomalies that are not categorized under a specific operation per side.
        /// </summary>
        IReadOnlyPair<AdaptedAutofitAnomalies> AnomalyInfo { get; }

        /// <summary>
        /// Side that AutoFit is only allowed to operate on.
        /// </summary>
        FittingSide AutoFitEnabledSide { get; }

        /// <summary>
        /// FBC baseline state pushed to TalnoMex screen.
        /// </summary>
        IReadOnlyPair<FeedbackCancellerInitializationState?> FbcState { get; }

        /// <summary>
        /// Which AutoFit operation have completed per side.
        /// </summary>
        IReadOnlyPair<AutoFitOperation?> CompletedOperations { get; }

        /// <summary>
        /// The AutoFit result state per side.
        /// </summary>
        IReadOnlyPair<AutoFitResultState?> ResultStates { get; }

        /// <summary>
        /// A flag indicating whether AutoFit operation is NOT-SUPPORTED / NOT-RUN / RUN per side.
        /// </summary>
        IReadOnlyPair<AutoFitState> AutoFitOperationState { get; }

        /// <summary>
        /// Indicates what side AutoFit can be executed on.
        /// Even if AutoFit has been run, as long as AutoFit is enabled for a side, we should return the side here.
        /// Exception is that when both side are bonded.
        /// </summary>
        FittingSide CanExecuteSide { get; }

        /// <summary>
        /// Side that Auto Experience would run on. We always have this as binaural, since we have to run learning (which is a binaural only process).  This can be toggled between binaural (initial value) and monaural when applying results.
        /// </summary>
        FittingSide AutoExperienceEnabledSide { get; }

        /// <summary>
        /// If Auto Experience is running, this will be set to the subroutines that are currently running, otherwise all will be false.
        /// </summary>
        IReadOnlyPair<AutoFitSubroutineType> CurrentRunningSubroutines { get; }

        /// <summary>
        /// Returns the cached result for one side. To change it, pass a mutator to SafeUpdateSide
        /// rather than editing the returned value.
        /// </summary>
        AdaptedAutoFitResult GetSideInfo(Side side);

        /// <summary>
        /// Replaces the result for one side with whatever the mutator returns. The mutator receives
        /// the current value and must return the new one.
        /// </summary>
        void SafeUpdateSide(Side side, Func<AdaptedAutoFitResult, AdaptedAutoFitResult> mutator);

        /// <summary>
        /// Applies the mutator to each side included in the sides flag. The mutator is also given
        /// the side it is working on, so one delegate can serve both ears.
        /// </summary>
        void SafeUpdateSides(FittingSide sides, Func<AdaptedAutoFitResult, Side, AdaptedAutoFitResult> mutator);

        /// <summary>
        /// Groups several updates so their change events can be aggregated; dispose the returned
        /// transaction to end the grouping.
        /// </summary>
        DisposableTransaction CreateEventAggregateTransaction();
    }
}
