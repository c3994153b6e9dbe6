using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.FeedbackCanceller;
using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using System;

namespace ProFit.Application.FittingLogicCore.Managers;

/// <summary>
/// This class manages state management between the FBCInit Module and the user interface.
/// </summary>
public class FeedbackCancellerInitializationManager : IDisposable
{
    private FeedbackCancellationInitializationRunner _talnomexRunner;
    private FeedbackCancellerUpdateSource _lastUpdateTriggerSource;
    private FeedbackCancellerSubroutines _subroutines;
    private readonly AdjustmentEngine _adjustmentEngine;
    private readonly Pair<IFittingInstrument> _instruments = new();
    private readonly Pair<FeedbackCancellerStateWatcher> _stateWatchers = new();

    /// <summary>
    /// One simulated settings provider per ear, created eagerly and read when a simulated process
    /// is built.
    /// </summary>
    public IReadOnlyPair<SimulatedMonauralFbcSettingsProvider> SimulatedFbcSettings { get; } = Pair.Create(_ => new SimulatedMonauralFbcSettingsProvider());
    /// <summary>
    /// Constructor
    /// </summary>
    public FeedbackCancellerInitializationManager(IBinauralEventTransactionManager transactionManager, AdjustmentEngine adjustmentEngine)
    {
        _subroutines = new FeedbackCancellerSubroutines(transactionManager);
        // Throws at construction when no adjustment engine is given, rather than failing later
        // inside a watcher.
        _adjustmentEngine = adjustmentEngine.ThrowIfNull(nameof(adjustmentEngine));
    }

    /// <summary>
    /// Fire when the TalnoMex process is complete.
    /// </summary>
    public event EventHandler TalnomexCompleted;

    /// <summary>
    /// Fire when FBCInit Trigger Source is updated
    /// </summary>
    public event EventHandler TriggerSourceUpdated;

    /// <summary>
    /// Indicates if the feedback initialization is running.
    /// </summary>
    public bool TalnoMexInProgress
    {
        // False until the runner is first created; reading TalnomexRunner would create it.
        get { return _talnomexRunner != null && _talnomexRunner.Status.Binaural.InProgress(); }
    }

    /// <summary>
    /// Property for accessing the singleton TalnoMexRunner instance.
    /// </summary>
    public FeedbackCancellationInitializationRunner TalnomexRunner
    {
        get
        {
            // Built once on first access from the instruments bound at that moment; sides bound
            // later do not reach the existing runner.
            return ThreadSafe.LazyInit(
                ref _talnomexRunner, 
                CreateTalnomexRunner);
        }
    }

    public IFeedbackCancellerSubroutines Subroutines
    {
        get { return _subroutines; }
    }

    /// <summary>
    /// Controls when the source of a TalnoMex update. For Test vs. Manual FBC Init
    /// </summary>
    public FeedbackCancellerUpdateSource LastUpdateTriggerSource
    {
        get { return _lastUpdateTriggerSource; }
        set
        {
            _lastUpdateTriggerSource = value;
            // Raised on every set, even when the value does not change.
            TriggerSourceUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Bind to the instrument.
    /// </summary>
    /// <param name="fi">The instrument</param>
    /// <param name="side">The side</param>
    public void BindToInstrument(IFittingInstrument fi, Side side)
    {
        _instruments[side] = fi;
        // Subroutines are bound even when the instrument is null or has no feedback-canceller
        // feature.
        _subroutines.BindToInstrument(fi, side); 
        IFeedbackCancellationFeature fbcFeature = fi?.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>();

        // If the device supports TalnoMex, bind a watcher to it
        if (fbcFeature != null)
        {
            // Replaces an existing watcher without disposing it.
            _stateWatchers[side] = new FeedbackCancellerStateWatcher(this, fbcFeature, side, _adjustmentEngine);
        }
        // If the device does not support TalnoMex, release the watcher (if it exists)
        else
        {
            _stateWatchers[side]?.Dispose();
            _stateWatchers[side] = null;
        }
    }

    public void Dispose()
    {
        // Sides without feedback-canceller support hold null watchers, and this loop calls Dispose
        // on every slot the pair enumerates.
        foreach(FeedbackCancellerStateWatcher watcher in _stateWatchers)
        {
            watcher.Dispose();
        }
    }

    public FittingSide TargetingSide { get; set; }

    public bool IsSimulatedFeedbackCancellerInitializationSupported()
    {
        //Check if enabled in app.config                                           
        return AppConfigSettings.GetAppSettingBool("EnableSimulatedTalnoMex") ?? false;
    }

    #region Private Method

    /// <summary>
    /// Creates the runner that performs FBC for both sides.
    /// </summary>
    private FeedbackCancellationInitializationRunner CreateTalnomexRunner()
    {
        return new(_instruments.Convert(CreateMonauralProcess));
    }

    private IMonauralFbcInitialization CreateMonauralProcess(IFittingInstrument instrument)
    {
        // A simulated device without the app setting falls back to the real process instead of
        // being rejected.
        if (instrument.Source == FittingInstrumentSource.ChosenFromSimulation && IsSimulatedFeedbackCancellerInitializationSupported())
        {
            return new SimulatedMonauralFbcInitialization(instrument, SimulatedFbcSettings[instrument.Side]);
        }

        return new MonauralFbcInitialization(instrument, null);
    }

    public void FireTalnomexComplete()
    {
        TalnomexCompleted?.Invoke(this, EventArgs.Empty);
    }

    #endregion
}
