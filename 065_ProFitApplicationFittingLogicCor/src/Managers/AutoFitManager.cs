/*
 * Works out, for each side, whether autofit is available for the bound fitting instrument, and
 * keeps a binaural result cache in step with that instrument's features. BindToInstrument picks
 * one of two paths. If the side has no virtual hearing aid, is a simulated instrument while the
 * config switch is off, or fails TryBindToInstrument, the side's managers, watcher and cache entry
 * are cleared. Otherwise the side's acoustic model update manager is switched to autofit, the
 * cache entry is seeded from feedback-cancellation, connection and gain-acclimation state, any
 * session data is applied on top, and a new event watcher is created. When the cache reports that
 * a side's enabled flag changed, that side's acoustic options manager is notified.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using System;

namespace ProFit.Application.FittingLogicCore.Managers;

/// <summary>
/// This class manages state management between the FBCInit Module and the acoustic modeling UI for editing sound quality goals.
/// </summary>
public class AutoFitManager : IDisposable
{
    /// <summary>
    /// These per-side slots are filled by SetSideToSupported and set to null by
    /// SetSideToNotSupported, so a null entry marks a side without autofit.
    /// </summary>
    private readonly Pair<AutoFitEventStateWatcher> _autoFitEventStateWatchers = new();
    private readonly Pair<AcousticModelUpdateDataManager> _dataManagers = new();
    private readonly Pair<AcousticOptionsSideManager> _sideManagers = new();
    private readonly Pair<IFittingInstrument> _instruments = new();

    private readonly AdjustmentEngine _adjustmentEngine;
    /// <summary>
    /// This is read once in the constructor and is fixed for the lifetime of this manager.
    /// </summary>
    private readonly bool _isPediatric;
    private AdaptedAutofitImplementation _autoFitImplementation;
    private BinauralAutoFitResultCache _autoFitResultCache;

    /// <summary>
    /// Constructor
    /// </summary>
    public AutoFitManager(FeedbackCancellerInitializationManager fbcManager, IBinauralEventTransactionManager transactionManager, IFittingServices fittingServices, AdjustmentEngine adjustmentEngine)
    {
        _autoFitImplementation = new AdaptedAutofitImplementation(fbcManager, transactionManager, fittingServices);
        _autoFitResultCache = new BinauralAutoFitResultCache();
        // This subscription is removed again in Dispose.
        _autoFitResultCache.SidesUpdated += AutoFitResultCache_SideUpdated;
        _adjustmentEngine = adjustmentEngine;

        //Check if the loaded patient is pediatric
        _isPediatric = BirthDateManager.IsPediatric();
    }

    /// <summary>
    /// Protected access to the autofit core operations
    /// </summary>
    public IAutoFitImplementation AutoFitImplementation => _autoFitImplementation; 

    public IAutoFitResultCache AutoFitResultCache => _autoFitResultCache;

    public IReadOnlyPair<AutoFitSimulatedResultBuilder> SimulatedResultBuildersForDialog { get; set; }

    /// <summary>
    /// For a pediatric patient this is None even when the instrument supports both sides, while
    /// InstrumentSupportedSides still reports the implementation's sides.
    /// </summary>
    public FittingSide FittingSupportedSides => _isPediatric
        ? FittingSide.None
        : InstrumentSupportedSides;

    public FittingSide InstrumentSupportedSides => _autoFitImplementation.SupportedSides;

    /// <summary>
    /// Bind to the instrument. This will modify our state.
    /// </summary>
    /// <param name="fi">The instrument</param>
    /// <param name="side">The side</param>
    /// <param name="sessionData">Existing session data</param>
    public void BindToInstrument(IFittingInstrument fi, Side side, MonauralAutoFitOperationSessionData sessionData)
    {
        // The instrument is stored before any check, so it is recorded even for a side that ends
        // up unsupported; fi itself must not be null because its VirtualHearingAid is read next.
        _instruments[side] = fi;
        //Bound instrument must not be null
        if (fi.VirtualHearingAid is null)
        {
            SetSideToNotSupported(side);
        }
        //If we have a simulated device, it's only supported if we enable it in app.config
        else if (!EnableSimulatedAutoFit() && fi.Source == FittingInstrumentSource.ChosenFromSimulation)
        {
            SetSideToNotSupported(side);
        }
        //Bound instrument must support autofit
        else if (_autoFitImplementation.TryBindToInstrument( fi, side, out IMeasuredRealEarDataFeature rediFeature, out IAcousticModelOptimizationV3SubFeature subFeature))
        {
            SetSideToSupported(fi, side, sessionData, rediFeature, subFeature);
        }
        else
        {
            SetSideToNotSupported(side);
        }
    }

    /// <summary>
    /// This pairs the cached result for the side with that side's data manager, which is null when
    /// the side was last set to not supported.
    /// </summary>
    public MonauralAutoFitOperationSessionData CreateSessionData(Side side) => MonauralAutoFitOperationSessionData.CreateFromResult(AutoFitResultCache.GetSideInfo(side), _dataManagers[side]);

    public void TrackInitialData()
    {
        ProFit.DataTracking.TrackData.AutoFitInitialTrackingData state = new()
        {
            SupportedSide = InstrumentSupportedSides,
            EnabledSide = AutoFitResultCache.AutoFitEnabledSide,
        };
        ProFit.DataTracking.TrackData.TrackInitialAutoFitState(state);
    }

    public void Dispose()
    {
        _autoFitResultCache.SidesUpdated -= AutoFitResultCache_SideUpdated;

        foreach (AutoFitEventStateWatcher resultManager in _autoFitEventStateWatchers)
        {
            resultManager.Dispose();
        }
    }

    /// <summary>
    /// A null result from the setting lookup counts as disabled.
    /// </summary>
    private static bool EnableSimulatedAutoFit() => AppConfigSettings.GetAppSettingBool("EnableSimulatedAutoFit") ?? false;

    /// <summary>
    /// Only sides whose IsAutoFitEnabled value actually changed are notified. For example, if left
    /// goes from true to false and right stays true, only the left side manager is called. A side
    /// whose result became null compares as null, so clearing an enabled side also notifies it.
    /// </summary>
    private void AutoFitResultCache_SideUpdated(object sender, FittingSideValueChangedEventArgs<IReadOnlyPair<AdaptedAutoFitResult>> e)
    {
        foreach (Side s in e.Side.GetDormerex2SingleSideIterator())
        {
            bool? oldEnabled = e.OldValue[s]?.IsAutoFitEnabled;
            bool? newEnabled = e.NewValue[s]?.IsAutoFitEnabled;
            if (oldEnabled != newEnabled)
            {
               _sideManagers[s]?.OnAutoFitAcousticModelingChanged(_autoFitResultCache);
            }
        }
    }

    /// <summary>
    /// This method is invoked when the bound side does not support autofit
    /// </summary>
    /// <param name="side">Target side</param>
    private void SetSideToNotSupported(Side side)
    {
        //Release data manager update control
        _dataManagers[side] = null;
        // With the side manager gone, later cache changes for this side notify nobody.
        _sideManagers[side] = null;

        //Remove event watchers
        _autoFitEventStateWatchers[side]?.Dispose();
        // The old watcher is disposed before its slot is cleared, so it stops writing into the
        // cache.
        _autoFitEventStateWatchers[side] = null;

        //Remove result status
        _autoFitResultCache.SafeUpdateSide(side, _ => null);
    }

    /// <summary>
    /// This method is invoked when the bound side supports autofit
    /// </summary>
    /// <param name="fi">Target instrument</param>
    /// <param name="side">Target side</param>
    /// <param name="sessionData">Existing session data</param>
    private void SetSideToSupported(IFittingInstrument fi, Side side, MonauralAutoFitOperationSessionData sessionData,
            IMeasuredRealEarDataFeature realEarFeature, IAcousticModelOptimizationV3SubFeature subFeature)
    {
        _dataManagers[side] = fi.AcousticOptionSideManager.AcousticModelUpdateManager;
        _dataManagers[side].AcousticModelUpdateType = AcousticModelOptimizationType.AutoFit;

        _sideManagers[side] = fi.AcousticOptionSideManager;
        IFeedbackCancellationFeature fbcFeature = fi.VirtualHearingAid.GetComponent<IFeedbackCancellationFeature>();
        ISideConnectionStatusServices connectionServices = fi.SideCommServices.GetInterface<ISideConnectionStatusServices>();
        IGainAcclimationFeature gainAcclimationFeature = fi.VirtualHearingAid.GetComponent<IGainAcclimationFeature>();

        // The previous cached result is copied with the listed fields overwritten. A simulated
        // instrument counts as connected whatever the connection service says, and only Live or
        // ChosenFromSimulation sources count as a supported device type.
        _autoFitResultCache.SafeUpdateSide(
            side,
            lastResult => lastResult with
            {
                FbcResult = fbcFeature.FeedbackCancellerInitializationState,
                IsAutoFitEnabled = subFeature.IsAutoFitDataInUse,
                IsInstrumentConnected = 
                    fi.Source == FittingInstrumentSource.ChosenFromSimulation
                    || connectionServices.InstrumentIsConnected,
                IsAutoExperienceManagerEnabled = gainAcclimationFeature.IsInAutomaticMode,
                IsSupportedDeviceType = 
                    fi.Source == FittingInstrumentSource.Live
                    | fi.Source == FittingInstrumentSource.ChosenFromSimulation,
            });

        // Session data is applied after the fresh snapshot, so its saved values override the ones
        // just read from the instrument, and its spectra are pushed into the side's data manager.
        if (sessionData != null)
        {
            AutoFitResultCache.SafeUpdateSide(side, sessionData.ApplyToResult);

            sessionData.AcousticModelSpectra.ApplyToManager(_dataManagers[side], true);
        }

        // Disposes any earlier watcher for this side before replacing it.
        _autoFitEventStateWatchers[side]?.Dispose();
        // The watcher receives the data manager stored above, so it and the cache work on the same
        // per-side objects.
        _autoFitEventStateWatchers[side] = new AutoFitEventStateWatcher(fi, _autoFitResultCache, fbcFeature, realEarFeature, subFeature, connectionServices, gainAcclimationFeature,  _dataManagers[side], _adjustmentEngine, side);
    }
}
