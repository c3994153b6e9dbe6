/*
 * Keeps one AdaptedAutoFitResult per side in a shared pair and raises SidesUpdated with before and
 * after pairs whenever a side is replaced. Writers go through SafeUpdateSide or SafeUpdateSides.
 * These run a caller-supplied mutator on the stored value, or on a fresh result when the slot is
 * empty, under one lock, and then pass the change to OnUpdate. While aggregate transactions are
 * open, OnUpdate only records which sides changed. Closing the last transaction raises one event
 * from the pair captured in CreateEventAggregateTransaction to the current pair. The read-only
 * properties project the live pair into per-side views without taking the lock.
 */
#nullable enable

using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;

namespace ProFit.Application.FittingLogicCore.AutoFit;

public class BinauralAutoFitResultCache : IAutoFitResultCache
{
    /// <summary>
    /// The live per-side results; every write happens under _lock, but GetSideInfo and the
    /// projecting getters read it without locking.
    /// </summary>
    private readonly IPair<AdaptedAutoFitResult> _resultPair = new Pair<AdaptedAutoFitResult>();
    /// <summary>
    /// Union of sides changed while events are being aggregated; reset to None once the outermost
    /// transaction closes.
    /// </summary>
    private FittingSide _aggregateSideChanged = FittingSide.None;
    /// <summary>
    /// Used as the before value of the combined event; set to null after the outermost transaction
    /// closes, so it is meaningful only while _aggregatingEventsScopeCount is above zero.
    /// </summary>
    private IReadOnlyPair<AdaptedAutoFitResult> _aggregateBefore = default!;
    /// <summary>
    /// Nesting depth of open aggregate transactions; OnUpdate raises nothing while it is non-zero.
    /// </summary>
    private int _aggregatingEventsScopeCount;
    private readonly object _lock = new();

    public BinauralAutoFitResultCache()
    {
    }

    public void SafeUpdateSide(Side side, Func<AdaptedAutoFitResult, AdaptedAutoFitResult> mutator)
    {
        var before = new Pair<AdaptedAutoFitResult>();
        var after = new Pair<AdaptedAutoFitResult>();
        lock (_lock)
        {
            // An empty slot is treated as a new AdaptedAutoFitResult, so the mutator never
            // receives null and the event's before value is that fresh instance rather than null.
            AdaptedAutoFitResult currentResult = _resultPair[side] ?? new AdaptedAutoFitResult();
            // The mutator runs while _lock is held, so it must not wait on another thread that
            // needs this cache.
            AdaptedAutoFitResult newResult = mutator(currentResult);
            _resultPair[side] = newResult;

            // The before and after pairs only carry this side; the opposite slot is left
            // unassigned.
            before[side] = currentResult;
            after[side] = newResult;

            // OnUpdate is called inside the lock (Monitor is re-entrant, so its own lock
            // succeeds), which means SidesUpdated handlers run while _lock is held.
            OnUpdate(side.ToFittingSide(), before, after);
        }
    }

    /// <summary>
    /// Applies the mutator to each side GetDormerex2SingleSideIterator yields for sides, then makes
    /// a single OnUpdate call for all of them with the sides argument as passed, rather than one
    /// per side.
    /// </summary>
    public void SafeUpdateSides(FittingSide sides, Func<AdaptedAutoFitResult, Side, AdaptedAutoFitResult> mutator)
    {
        var before = new Pair<AdaptedAutoFitResult>();
        var after = new Pair<AdaptedAutoFitResult>();
        lock (_lock)
        {
            foreach (Side side in sides.GetDormerex2SingleSideIterator())
            {
                AdaptedAutoFitResult currentResult = _resultPair[side] ?? new AdaptedAutoFitResult();
                AdaptedAutoFitResult newResult = mutator(currentResult, side);

                _resultPair[side] = newResult;

                before[side] = currentResult;
                after[side] = newResult;
            }

            OnUpdate(sides, before, after);
        }
    }

    /// <summary>
    /// Suppresses events and upon <see cref="DisposableTransaction.Dispose"/>, the original before value is passed
    /// with the resulting value to all subscribers. Useful when making several changes at once and wanting to
    /// distill down to first and last states and mixing the changed side.
    /// </summary>
    public DisposableTransaction CreateEventAggregateTransaction()
    {
        lock (_lock)
        {
            // The transaction's Dispose decrements this, so every created transaction must be
            // disposed or events stay suppressed.
            _aggregatingEventsScopeCount++;
            // Re-captured on every call, including nested ones, so the combined event's before
            // value is the pair at the most recent opening.
            _aggregateBefore = _resultPair.Convert(r => r);
        }

        return new DisposableTransaction(() =>
        {
            lock (_lock)
            {
                _aggregatingEventsScopeCount--;
                // Only the outermost close flushes: with two nested transactions the count goes 2
                // to 1 (nothing raised) then 1 to 0 (flush).
                if (_aggregatingEventsScopeCount == 0)
                {
                    // If no update happened inside the transaction, no event is raised at all.
                    if (_aggregateSideChanged != FittingSide.None)
                    {
                        // The after argument is _resultPair itself, the same object that later
                        // updates change.
                        SidesUpdated?.Invoke(this, new FittingSideValueChangedEventArgs<IReadOnlyPair<AdaptedAutoFitResult>>(
                                _aggregateBefore,
                                _resultPair,
                                _aggregateSideChanged));
                    }

                    _aggregateSideChanged = FittingSide.None;
                    _aggregateBefore = null!;
                }
            }
        });
    }

    /// <summary>
    /// Inside an aggregate transaction it only merges sideChanged into _aggregateSideChanged and
    /// returns; otherwise it raises SidesUpdated with the given pairs.
    /// </summary>
    private void OnUpdate(FittingSide sideChanged,
                          IReadOnlyPair<AdaptedAutoFitResult> beforeResults,
                          IReadOnlyPair<AdaptedAutoFitResult> afterResults)
    {
        lock (_lock)
        {
            if (_aggregatingEventsScopeCount != 0)
            {
                _aggregateSideChanged = _aggregateSideChanged.AddSide(sideChanged);
                return;
            }
        }

        // Raised after OnUpdate's own lock is released, though both update methods still hold
        // _lock at this point.
        SidesUpdated?.Invoke(this, new FittingSideValueChangedEventArgs<IReadOnlyPair<AdaptedAutoFitResult>>(
                beforeResults,
                afterResults,
                sideChanged));
    }

    public event EventHandler<FittingSideValueChangedEventArgs<IReadOnlyPair<AdaptedAutoFitResult>>>? SidesUpdated;

    /// <summary>
    /// Reads the slot directly, without the empty-slot fallback the update methods use.
    /// </summary>
    public AdaptedAutoFitResult GetSideInfo(Side side)
    {
        return _resultPair[side];
    }

    public IReadOnlyPair<AutoFitState> AutoFitOperationState => _resultPair.Convert(result => result.State);

    public IReadOnlyPair<AdaptedAutofitAnomalies> AnomalyInfo => _resultPair.Convert<AdaptedAutofitAnomalies>(result => result.AnomalyInfo);

    /// <summary>
    /// ModelUpdated adds Calibrate and TargetMatchCompleted adds TargetMatch, so both true gives
    /// Calibrate | TargetMatch and neither gives None rather than null.
    /// </summary>
    public IReadOnlyPair<AutoFitOperation?> CompletedOperations => _resultPair.Convert<AutoFitOperation?>(result =>
                                                                       {
                                                                           AutoFitOperation ops = AutoFitOperation.None;
                                                                           if (result.ModelUpdated)
                                                                           {
                                                                               ops |= AutoFitOperation.Calibrate;
                                                                           }

                                                                           if (result.TargetMatchCompleted)
                                                                           {
                                                                               ops |= AutoFitOperation.TargetMatch;
                                                                           }

                                                                           return ops;
                                                                       });


    public IReadOnlyPair<AutoFitSubroutineType> CurrentRunningSubroutines => _resultPair.Convert(result => result.RunningSubroutine);

    /// <summary>
    /// Checks run in priority order: NotRun beats a disconnected last attempt, which beats a
    /// disabled autofit, and only when all three pass does the anomaly info decide. E.g. State
    /// NotRun with WasLastAttemptDisconnected true yields NotRun.
    /// </summary>
    public IReadOnlyPair<AutoFitResultState?> ResultStates => Pair.CreateWithSides<AutoFitResultState?>(_resultPair.SupportedSide,
                                                                  side =>
                                                                  {
                                                                      AdaptedAutoFitResult result = _resultPair[side];

                                                                      if (result.State is AutoFitState.NotRun)
                                                                      {
                                                                          return AutoFitResultState.NotRun;
                                                                      }

                                                                      if (_resultPair[side].WasLastAttemptDisconnected)
                                                                      {
                                                                          return AutoFitResultState.Disconnected;
                                                                      }

                                                                      if (_resultPair[side].IsAutoFitEnabled == false)
                                                                      {
                                                                          return AutoFitResultState.NotCompleted;
                                                                      }

                                                                      return result.AnomalyInfo.GetResultState();
                                                                  });

    /// <summary>
    /// A side is included only when its stored result reports both a supported device type and a
    /// connected instrument.
    /// </summary>
    public FittingSide CanExecuteSide => _resultPair.GetTrueSide(result => result.IsSupportedDeviceType && result.IsInstrumentConnected);

    /// <summary>
    /// The cast lifts FbcResult to the nullable type the interface exposes.
    /// </summary>
    public IReadOnlyPair<FeedbackCancellerInitializationState?> FbcState => _resultPair.Convert(result => (FeedbackCancellerInitializationState?)result.FbcResult);

    /// <summary>
    /// Indicates if a side has currently perform an autofit (does not mean it ran an autofit in the past in this session or loaded one from Fitting State).
    /// </summary>
    public FittingSide AutoFitEnabledSide => _resultPair.GetTrueSide(result => result.IsAutoFitEnabled);

    /// <summary>
    /// Indicates if a side has performed an auto experience manager operation.
    /// </summary>
    public FittingSide AutoExperienceEnabledSide => _resultPair.GetTrueSide(result => result.IsAutoExperienceManagerEnabled);
}
