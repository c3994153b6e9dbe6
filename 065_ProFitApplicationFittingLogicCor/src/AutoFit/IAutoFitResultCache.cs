#nullable enable

using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Components;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;

namespace ProFit.Application.FittingLogicCore.AutoFit;

/// <summary>
/// Provides incremental update caching and an event system to signal users when an autofit-related change has occurred.
/// </summary>
public interface IAutoFitResultCache
{
    /// <summary>
    /// Raised after each update, or once per outermost aggregate transaction.
    /// </summary>
    event EventHandler<FittingSideValueChangedEventArgs<IReadOnlyPair<AdaptedAutoFitResult>>>? SidesUpdated;
    /// <summary>
    /// The mutator receives the current result, or a new default if none is cached, and returns the
    /// replacement.
    /// </summary>
    void SafeUpdateSide(Side side, Func<AdaptedAutoFitResult, AdaptedAutoFitResult> mutator);
    /// <summary>
    /// The mutator is called once for each single side in sides, with that side passed in.
    /// </summary>
    void SafeUpdateSides(FittingSide sides, Func<AdaptedAutoFitResult, Side, AdaptedAutoFitResult> mutator);
    /// <summary>
    /// May return null for a side that was never updated.
    /// </summary>
    AdaptedAutoFitResult GetSideInfo(Side side);

    IReadOnlyPair<AdaptedAutofitAnomalies> AnomalyInfo { get; }
    IReadOnlyPair<AutoFitState> AutoFitOperationState { get; }

    /// <summary>
    /// Gets the operations each side has completed in this session. <see cref="AutoFitOperation"/> for possible options.
    /// </summary>
    IReadOnlyPair<AutoFitOperation?> CompletedOperations { get; }
    IReadOnlyPair<AutoFitSubroutineType> CurrentRunningSubroutines { get; }

    /// <summary>
    /// Gets the autofit result state of each side.
    /// </summary>
    IReadOnlyPair<AutoFitResultState?> ResultStates { get; }

    /// <summary>
    /// Gets a pair in which true side is the side that may execute autofit (Live instrument and instrument type is supported).
    /// </summary>
    FittingSide CanExecuteSide { get; }

    IReadOnlyPair<FeedbackCancellerInitializationState?> FbcState { get; }

    /// <summary>
    /// Indicates if a side has currently perform an autofit (does not mean it ran an autofit in the past in this session or loaded one from Fitting State).
    /// </summary>
    FittingSide AutoFitEnabledSide { get; }

    /// <summary>
    /// Indicates if a side has performed an auto experience manager operation.
    /// </summary>
    FittingSide AutoExperienceEnabledSide { get; }

    /// <summary>
    /// Groups several updates so their change events can be aggregated; dispose the returned
    /// transaction to end the grouping.
    /// </summary>
    DisposableTransaction CreateEventAggregateTransaction();
}

/// <summary>
/// Convenience queries built on IAutoFitResultCache.
/// </summary>
public static class IAutoFitResultCacheExtensions
{
    /// <summary>
    /// True if at least one side reports a running subroutine other than None.
    /// </summary>
    public static bool IsEitherSideRunningAutoFit(this IAutoFitResultCache cache)
    {
        return cache.CurrentRunningSubroutines.Any(r => r != AutoFitSubroutineType.None);
    }
}
