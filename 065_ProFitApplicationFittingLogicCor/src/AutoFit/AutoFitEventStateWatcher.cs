/*
 * Keeps one side's cached AdaptedAutoFitResult in step with the instrument and its features. The
 * constructor subscribes to five events: connection status, feedback cancellation initialization
 * state, measured real-ear data cleared, real-ear model changed, and the automatic gain
 * acclimation enabled position. Each handler reads the current feature state and passes the cache
 * a function that returns a `with` copy of the previous result for `_side`. The model-changed and
 * cleared handlers also call MonitorSessionNotes, which records RunAutoFit or ClearAutoFit session
 * notes. Dispose removes the same five handlers, so the cache stops changing only once it has been
 * called.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Services;
using System;

namespace ProFit.Application.FittingLogicCore.AutoFit;

public class AutoFitEventStateWatcher : IDisposable 
{
    private readonly IAcousticModelOptimizationV3SubFeature _subFeature;
    private readonly IMeasuredRealEarDataFeature _realEarFeature;
    private readonly IGainAcclimationFeature _gainAcclimationFeature;
    private readonly IFeedbackCancellationFeature _fbcFeature;
    private readonly ISideConnectionStatusServices _connectionService;
    private readonly AcousticModelUpdateDataManager _dataManager;
    private readonly AdjustmentEngine _adjustmentEngine;
    private readonly IFittingInstrument _instrument;
    private readonly IAutoFitResultCache _resultCache;
    private readonly Side _side;
    /// <summary>
    /// AutoFit-in-use value captured at construction; it is assigned only in the constructor and
    /// decides whether turning AutoFit off writes a ClearAutoFit note.
    /// </summary>
    private bool _initialAutoFitEnabled;
    /// <summary>
    /// AutoFit-in-use value seen on the last MonitorSessionNotes call, used to detect a change
    /// between calls.
    /// </summary>
    private bool _previousAutoFitEnabled;

    public AutoFitEventStateWatcher(
        IFittingInstrument instrument,
        IAutoFitResultCache resultCache,
        IFeedbackCancellationFeature fbcFeature,
        IMeasuredRealEarDataFeature realEarFeature,
        IAcousticModelOptimizationV3SubFeature subFeature,
        ISideConnectionStatusServices connectionService,
        IGainAcclimationFeature gainAcclimationFeature,
        AcousticModelUpdateDataManager dataManager,
        AdjustmentEngine adjustmentEngine,
        Side side)
    {
        _instrument = instrument;
        _resultCache = resultCache;
        _fbcFeature = fbcFeature;
        _realEarFeature = realEarFeature;
        _subFeature = subFeature;
        _connectionService = connectionService;
        _gainAcclimationFeature = gainAcclimationFeature;
        _dataManager = dataManager;
        _adjustmentEngine = adjustmentEngine;
        _side = side;

        // Both flags start from the same snapshot, so the first MonitorSessionNotes call sees a
        // change only if the in-use state moved after construction.
        _initialAutoFitEnabled = subFeature.IsAutoFitDataInUse;
        _previousAutoFitEnabled = subFeature.IsAutoFitDataInUse;

        // Each subscription here has a matching removal in Dispose; a handler added without one
        // keeps this watcher alive and updating the cache.
        _connectionService.InstrumentConnectionStatusChanged += ConnectionService_FittingConnectStatusChanged;
        _fbcFeature.FeedbackCancellationInitializationStateChanged += FbcFeature_FeedbackCancellationInitializationStateChanged;

        _subFeature.MeasuredRealEarDataCleared += AutoFitSubFeature_MeasuredRealEarDataCleared;
        _realEarFeature.ModelChanged += RealEarFeature_ModelChanged;

        _gainAcclimationFeature.AutomaticGainAcclimation.IsEnabled.PositionChanged += AutomaticGainAcclimation_IsEnabled_PositionChanged;
    }

    public void Dispose ()
    {
        _connectionService.InstrumentConnectionStatusChanged -= ConnectionService_FittingConnectStatusChanged;
        _fbcFeature.FeedbackCancellationInitializationStateChanged -= FbcFeature_FeedbackCancellationInitializationStateChanged;

        _subFeature.MeasuredRealEarDataCleared -= AutoFitSubFeature_MeasuredRealEarDataCleared;
        _realEarFeature.ModelChanged -= RealEarFeature_ModelChanged;

        _gainAcclimationFeature.AutomaticGainAcclimation.IsEnabled.PositionChanged -= AutomaticGainAcclimation_IsEnabled_PositionChanged;
    }

    private void ConnectionService_FittingConnectStatusChanged(object sender, ProFit.Framework.Communications.Interfaces.InstrumentConnectionStatusEventArgs e)
    { 
        // A disconnected last attempt stays flagged only while the instrument is still
        // disconnected. For example, with WasLastAttemptDisconnected true, a reconnect gives true
        // && !true = false and clears it.
        _resultCache.SafeUpdateSide(_side, (AdaptedAutoFitResult result) =>
            result with { 
                IsInstrumentConnected = _connectionService.InstrumentIsConnected,
                WasLastAttemptDisconnected = result.WasLastAttemptDisconnected && !_connectionService.InstrumentIsConnected });
    }
        
    private void FbcFeature_FeedbackCancellationInitializationStateChanged(object sender, EventArgs e)
    {
        _resultCache.SafeUpdateSide(_side, (AdaptedAutoFitResult lastResult) =>
            lastResult with { FbcResult = _fbcFeature.FeedbackCancellerInitializationState });
    }

    private void AutomaticGainAcclimation_IsEnabled_PositionChanged(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<bool> e)
    {
        _resultCache.SafeUpdateSide(_side, (AdaptedAutoFitResult lastResult) =>
            lastResult with { IsAutoExperienceManagerEnabled = _gainAcclimationFeature.IsInAutomaticMode });
    }

    #region MeasuredRealEarData Model Event Handler
    /// <summary>
    /// Provides an event handler for the MeasuredRealEarDataFeature ModelChanged events, which detects
    /// whether or not the Measured Real-Ear Data (AutoFit) data is currently in use and updates the
    /// session notes accordingly.
    /// </summary>
    private void RealEarFeature_ModelChanged(object sender, PRINOZO.Common.EAModel.ModelChangedEventArgs e)
    {
        // The cache is updated before MonitorSessionNotes runs, so the cached IsAutoFitEnabled and
        // the session notes both reflect the same IsAutoFitDataInUse reading.
        _resultCache.SafeUpdateSide(_side, (AdaptedAutoFitResult result) =>
            result with { IsAutoFitEnabled = _subFeature.IsAutoFitDataInUse });

        MonitorSessionNotes();
    }
    #endregion MeasuredRealEarData Model Event Handler

    #region AcousticModelOptimizationSubFeature event handlers
    /// <summary>
    /// Event handler triggered whenever the instrument measurements are cleared; this arises in one of three situations: 
    /// 1) The Sync button is clicked when in SWAP mode; or 
    /// 2) The Sync button is clicked when the instrument is ACTIVE without the instrument being in SWAP mode; or 
    /// 3) When the instrument type changes from one to another within the Hyperion family.
    /// In all three cases, the AutoFit valid measurements collection will be cleared.
    /// </summary>
    private void AutoFitSubFeature_MeasuredRealEarDataCleared(object sender, EventArgs e)
    {
        // The data manager is reset only when its current optimization type is AutoFit, so data
        // for other optimization types survives the clear.
        if (_dataManager.AcousticModelUpdateType == AcousticModelOptimizationType.AutoFit)
            _dataManager.Reset();

        // OnMeasurementsCleared disables AutoFit, sets the state back to NotRun, clears
        // ModelUpdated and TargetMatchCompleted, and sets both anomaly flag sets to None.
        _resultCache.SafeUpdateSide(_side, (AdaptedAutoFitResult lastResult) =>
            lastResult.OnMeasurementsCleared());

        // Raises the model and targets changed event on the instrument so listeners refresh after
        // the cleared measurements.
        _instrument.ForceModelAndTargetsChangedEvent();
        MonitorSessionNotes();
    }
    #endregion AcousticModelOptimizationSubFeature event handlers

    #region Session Notes
    /// <summary>
    /// Only the first matching branch runs. When AutoFit data is in use, a RunAutoFit note is
    /// written on every call. Otherwise, if it was in use at construction, a ClearAutoFit note is
    /// written. Otherwise, if it changed since the last call, the RealEarMeasurements session
    /// adjustments for this side are reset. Example: with initial false, previous true and current
    /// false, the reset branch runs; with all three false, nothing is written.
    /// </summary>
    private void MonitorSessionNotes()
    {
        var isCurrentAutoFitEnabled = _subFeature.IsAutoFitDataInUse;
        var autoFitEnabledChanged = isCurrentAutoFitEnabled != _previousAutoFitEnabled;

        if (isCurrentAutoFitEnabled)
        {
            _adjustmentEngine.ProcessSessionAdjustment(
                new SessionNotesAdjustmentContext(
                    SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.RunAutoFit),
                    _side.ToFittingSide()));
        }
        else if (_initialAutoFitEnabled)
        {
            _adjustmentEngine.ProcessSessionAdjustment(
                new SessionNotesAdjustmentContext(
                    SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.ClearAutoFit),
                    _side.ToFittingSide()));
        }
        else if (autoFitEnabledChanged)
        {
            _adjustmentEngine.ResetSessionAdjustmentsByCategory(SessionAdjustmentCategory.RealEarMeasurements, _side.ToFittingSide());
        }

        // This must come after the change check above, or autoFitEnabledChanged would compare the
        // value with itself.
        _previousAutoFitEnabled = isCurrentAutoFitEnabled;
    }
    #endregion Session Notes
}
