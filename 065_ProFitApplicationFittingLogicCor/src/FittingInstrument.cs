/*
 * Holds one side's hearing instrument in a fitting session: it binds a virtual hearing aid and,
 * when one is connected, a marketed hearing aid controller to a set of per-side managers.
 * BindToInstrument passes the hearing aid to each manager, subscribes to model, target and
 * feature-state changes, and builds proxy adjustments for each preset; Dispose takes the same
 * pieces down. Change sources only set pending flags, and FirePendingEvents turns them into one
 * FittingDataChanged event, either at once or, while a suppressing event transaction is active,
 * when that transaction completes. Targets and model curves are cached until those flags fire, and
 * connection-status events swap the controller and push the current preset name to the cloud
 * presets manager.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.FCP.FirmwareServices;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.Streaming;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.FittingLogicCore.Managers.Tinnitus;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProFit.Application.FittingLogicCore
{
    public class FittingInstrument : IDisposable, IFittingInstrument
    {
        private readonly IEventTransactionManager _transactionManager;
        private readonly RemoteProgramming.Interfaces.ICloudPresetsManager _cloudPresetsManager;
        private readonly BestFitter _bestFitter;
        private readonly ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingTargetUserPreferencesFacade _fittingTargetPrefs = new ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingTargetUserPreferencesFacade();
        private readonly Dormerex2UndoItem _undoItem = new Dormerex2UndoItem();
        /// <summary>
        /// Model curve objects keyed by their concrete curve type; FirePendingEvents clears all
        /// entries whenever a model change was pending.
        /// </summary>
        private readonly Dictionary<Type, IModelSpectrums> _cachedModelCurves = new Dictionary<Type, IModelSpectrums>();
        private readonly TinnitusSideManager _tinnitusManager;
        private readonly MonauralEnvironmentManager _environmentManager;
        IIndicatorPhraseNameProvider _indicatorPhraseNameProvider;
        /// <summary>
        /// The order matters: CommServices must be set before the cloud presets manager is read
        /// from it, and the BestFitter needs that manager. The transaction manager uses the fitting
        /// data manager's adjustment engine and the global undo manager. No hearing aid is bound
        /// yet, so most managers are created unbound and receive the instrument later in
        /// BindToInstrument.
        /// </summary>
        public FittingInstrument(Side side, ICommunicationsServiceProvider commServices, FittingDataManager fdm, IBeginInvoke beginInvoker)
        {
            Side = side;
            FittingDataManager = fdm;
            FittingDataManager.BinauralFittingDataChanged += FittingDataManager_BinauralFittingDataChanged;
            CommServices = commServices;
            FittingPreset = new FittingPreset(this);
            SideCommServices = commServices.CreateFittingInstrumentCommunicationsServiceProvider(this);

            _beginInvoker = beginInvoker;
            _cloudPresetsManager = CommServices.GetInterface<IFittingServices>().CloudPresetsManager;
            _bestFitter = new BestFitter(this, _cloudPresetsManager);
            _environmentManager = new MonauralEnvironmentManager();
            MuteSideManager = new MuteSideManager(this);
            AcousticOptionSideManager = new AcousticOptionsSideManager();
            ReceiverChangeSideManager = new ReceiverChangeSideManager();
            _tinnitusManager = new TinnitusSideManager();
            _detailsDisplayAdapter = new FittingInstrumentDetailsDisplayAdapter();

            _transactionManager = new MonauralEventTransactionManager(this, FittingDataManager.AdjustmentEngine, GlobalFittingData.Instance.UndoMgr);
            _transactionManager.TransactionComplete += TransactionManager_TransactionComplete;

            SideCommServices.GetInterface<ISideConnectionStatusServices>().FittingConnectionStatusChanged += FittingConnectionStatusProvider_FittingConnectionStatusChanged;
            SideCommServices.GetInterface<ISideConnectionStatusServices>().MarketedHearingAidControllerChanged += FittingConnectionStatusProvider_MarketedHearingAidControllerChanged;

            _cloudPresetsManager.CustomPresetLoadedIntoCurrentInstrument += CloudPresetsManagerOnCustomPresetLoadedIntoCurrentInstrument;
            MaxStableGainDataProvider = new MaxStableGainDataProvider(this);
            DataLogSideManager = new DataLogSideManager(CommServices);
 
            _fittingTargetPrefs.FittingTargetsChanged += OnFittingTargetsChanged;
            SelfDiagnosisSideManager = new SelfDiagnosisSideManager();
            AutoRealEarMeasurementDataManager = new AutoRealEarMeasurementDataManager();
            ModelAndTargetParameters = new ModelAndTargetParameters(this);
        }

        /// <summary>
        /// Undoes BindToInstrument and the constructor's subscriptions: event handlers are removed
        /// from the hearing aid, controller, connection services, cloud presets manager,
        /// preferences and fitting data manager. The per-side managers are unbound or disposed, and
        /// the proxy presets are disposed and cleared. UnbindComplete is raised before
        /// CloudInformation is released.
        /// </summary>
        public void Dispose()
        {
            LogFittingInstrumentInfo("Disposing Fitting Instrument");
            UnbindFromVirtualHearingAidEvents();
            UnbindFromHearingAidControllerEvents();

            MuteSideManager.UnBindFromInstrument();
            _environmentManager.Dispose();
            MaxStableGainDataProvider.UnbindFromCurrentInstrument();
            // Passing null is how this manager is unbound; it has no separate unbind call.
            AcousticOptionSideManager.BindToInstrument(null);
            ReceiverChangeSideManager.UnbindFromInstrument();
            DataLogSideManager.Dispose();

            ModelAndTargetParameters.Dispose();
            SelfDiagnosisSideManager.UnbindFromInstrument();
            AutoRealEarMeasurementDataManager.Dispose();
            _tinnitusManager.UnbindFromInstrument();
            _detailsDisplayAdapter.Dispose();

            // FeatureProxyPresets is null until the first BindToInstrument, hence the
            // null-conditional calls.
            FeatureProxyPresets?.ForEach(item => item.Value.Dispose());
            FeatureProxyPresets?.Clear();

            FittingPreset.UnbindFromPreset();

            SideCommServices.GetInterface<ISideConnectionStatusServices>().FittingConnectionStatusChanged -= FittingConnectionStatusProvider_FittingConnectionStatusChanged;
            SideCommServices.GetInterface<ISideConnectionStatusServices>().MarketedHearingAidControllerChanged -= FittingConnectionStatusProvider_MarketedHearingAidControllerChanged;

            _cloudPresetsManager.CustomPresetLoadedIntoCurrentInstrument -= CloudPresetsManagerOnCustomPresetLoadedIntoCurrentInstrument;

            _fittingTargetPrefs.FittingTargetsChanged -= OnFittingTargetsChanged;

            FittingDataManager.BinauralFittingDataChanged -= FittingDataManager_BinauralFittingDataChanged;
            // The handler is removed before the transaction manager is disposed, so a completion
            // raised during disposal does not reach this instance.
            _transactionManager.TransactionComplete -= TransactionManager_TransactionComplete;
            _transactionManager.Dispose();
            OnUnbindComplete();
            CloudInformation?.UnbindFromMarketedHearingAidController();
            CloudInformation?.Dispose();
        }

        private IBeginInvoke _beginInvoker { get; set; }

        public IFittingInstrument GetOtherSideInstrument()
        {
            // Indexes the shared instrument collection with the opposite side, so the result is
            // the sibling instrument of the binaural pair.
            return FittingDataManager.Instruments[Side.OtherSide()];
        }

        /// <summary>
        /// Returns null (default) while a model change is still pending, because the cache has not
        /// been cleared yet, and also when no hearing aid is bound. When forceRefresh is false and
        /// no curves of type T are cached, new curves are built and stored. In every other case,
        /// including a forced refresh, new curves are built and returned without updating the
        /// cache.
        /// </summary>
        public T GetModelCurves<T>(MecoModelInputSource modelInputSource, bool forceRefresh)
            where T : IModelSpectrums
        {
            if (_modelCurvesChangedPending)
            {
                return default(T);
            }

            if (VirtualHearingAid == null)
            {
                return default(T);
            }

            var curveType = typeof(T);
            IModelSpectrums result;
            if (!forceRefresh && !_cachedModelCurves.TryGetValue(curveType, out result))
            {
                result = CreateCurves<T>(modelInputSource);
                _cachedModelCurves[typeof(T)] = result;
            }
            else
            {
                result = CreateCurves<T>(modelInputSource);
            }

            return (T)result; 
        }

        /// <summary>
        /// Chooses the constructor by the requested curve type; a type that matches none of the
        /// branches yields null. Each of the soft, average and loud levels from
        /// ModelAndTargetParameters is first passed through the modeling service's
        /// GetValidInputLevel for this input source. Coupler and stimulus come from the same
        /// parameters.
        /// </summary>
        private IModelSpectrums CreateCurves<T>(MecoModelInputSource inputSource)
            where T : IModelSpectrums
        {
            var coupler = ModelAndTargetParameters.Coupler;
            var stimulusType = ModelAndTargetParameters.InputStimulus;
            var modelingSvc = VirtualHearingAid.GetComponent<IModelingResponseService>();
            var currentSoftInputLevel = modelingSvc.GetValidInputLevel(ModelAndTargetParameters.SoftInputLevel, inputSource);
            var currentAverageInputLevel = modelingSvc.GetValidInputLevel(ModelAndTargetParameters.AverageInputLevel, inputSource);
            var currentLoudInputLevel = modelingSvc.GetValidInputLevel(ModelAndTargetParameters.LoudInputLevel, inputSource);

            IModelSpectrums result = null;
            if (typeof(T) == typeof(ModelOutputSpectrums))
            {
                result = new ModelOutputSpectrums(VirtualHearingAid, inputSource, stimulusType, coupler, currentSoftInputLevel, currentAverageInputLevel, currentLoudInputLevel);
            }
            else if (typeof(T) == typeof(ModelGainSpectrums))
            {
                result = new ModelGainSpectrums(VirtualHearingAid, inputSource, stimulusType, coupler, currentSoftInputLevel, currentAverageInputLevel, currentLoudInputLevel);
            }
            else if (typeof(T) == typeof(VerifyLoudnessSpectrums))
            {
                result = new VerifyLoudnessSpectrums(VirtualHearingAid, inputSource, stimulusType, coupler);
            }
            else if (typeof(T) == typeof(InputGainSpectrums))
            {
                result = new InputGainSpectrums(VirtualHearingAid, inputSource, coupler, stimulusType);
            }
            else if (typeof(T) == typeof(InputOutputSpectrums))
            {
                result = new InputOutputSpectrums(VirtualHearingAid, inputSource, coupler, stimulusType);
            }
            else if (typeof(T) == typeof(ModelMultispectrumGainSpectrums))
            {
                // The multispectrum variants use the multicurve level from the target tab
                // preferences and whether a cloud custom preset is loaded, not the three input
                // levels.
                result = new ModelMultispectrumGainSpectrums(VirtualHearingAid, coupler, stimulusType, (new TargetTabUserPreferencesFacade()).MulticurveLevel, IsCustomPresetLoaded());
            }
            else if (typeof(T) == typeof(ModelMultispectrumOutputSpectrums))
            {
                result = new ModelMultispectrumOutputSpectrums(VirtualHearingAid, coupler, stimulusType, (new TargetTabUserPreferencesFacade()).MulticurveLevel, IsCustomPresetLoaded());
            }
            else if (typeof(T) == typeof(ModelOutputDetailedSpectrums))
            {
                result = new ModelOutputDetailedSpectrums(VirtualHearingAid, inputSource, stimulusType, coupler, currentSoftInputLevel, currentAverageInputLevel, currentLoudInputLevel);
            }
            else if (typeof(T) == typeof(ModelGainDetailedSpectrums))
            {
                result = new ModelGainDetailedSpectrums(VirtualHearingAid, inputSource, stimulusType, coupler, currentSoftInputLevel, currentAverageInputLevel, currentLoudInputLevel);
            }

            return result;
        }

        public bool SuppressPendingChangeAssertions { get; set; }

        private bool _useDisplaySmoothing = true;

        /// <summary>
        /// Target for the current preset only; ClearCachedTarget resets it to null so the next read
        /// regenerates it.
        /// </summary>
        private ITarget _cachedTarget = null;
        public ITarget Target
        {
            get
            {
                // The target for the current preset is cached until targets change, the current
                // preset changes or fitting-target preferences change.
                return _cachedTarget ?? (_cachedTarget = GetTarget(CurrentPresetIndex));
            }
        }

        /// <summary>
        /// Uses the fitting formula configured for the given preset. When no hearing aid is bound
        /// the formula is null, and the final overload then returns null anyway.
        /// </summary>
        public ITarget GetTarget(int presetIndex)
        {
            var fittingFormula = VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>().GetFittingFormulaForPreset(presetIndex);
            return GetTarget(presetIndex, fittingFormula);
        }

        /// <summary>
        /// Builds the target for the preset behind a meco input source, or returns null when that
        /// source has no meco controls. StreamingPreview is special: it uses the star normal preset
        /// index and passes the streaming controls' current environment as an override, while other
        /// sources map directly to a preset index. An explicit formula override wins over the
        /// controls' current formula.
        /// </summary>
        public ITarget GetTarget(MecoModelInputSource modelInputSource, FittingFormulaName fittingFormulaOverride = null)
        {
            var mecoControls = GetMecoControls(modelInputSource);
            if (mecoControls == null)
            {
                return null;
            }

            var fittingFormula = fittingFormulaOverride ?? mecoControls.GetCurrentFittingFormula();
            var presetIndex = (modelInputSource == MecoModelInputSource.StreamingPreview) ? PresetUtils.GetStarNormalPresetIndex(VirtualHearingAid) : modelInputSource.ToPresetIndex();
            var streamingEnvironment = (modelInputSource == MecoModelInputSource.StreamingPreview) ? mecoControls.GetCurrentEnvironment() : null;

            return GetTarget(presetIndex, fittingFormula,
                ModelAndTargetParameters.SoftInputLevel, ModelAndTargetParameters.AverageInputLevel, ModelAndTargetParameters.LoudInputLevel, ModelAndTargetParameters.MaxLevel,
                ModelAndTargetParameters.Coupler, ModelAndTargetParameters.LevelUnit, ModelAndTargetParameters.InputStimulus,
                streamingEnvironment);
        }

        /// <summary>
        /// Fills in all level, coupler, unit and stimulus settings from ModelAndTargetParameters,
        /// leaving only preset and formula to the caller.
        /// </summary>
        public ITarget GetTarget(int presetIndex, FittingFormulaName fittingFormula)
        {
            return GetTarget(presetIndex, fittingFormula, ModelAndTargetParameters.SoftInputLevel, ModelAndTargetParameters.AverageInputLevel, ModelAndTargetParameters.LoudInputLevel, ModelAndTargetParameters.MaxLevel, ModelAndTargetParameters.Coupler, ModelAndTargetParameters.LevelUnit, ModelAndTargetParameters.InputStimulus);
        }

        /// <summary>
        /// Keeps the caller's levels but looks up the preset's configured fitting formula, as the
        /// single-argument overload does.
        /// </summary>
        public ITarget GetTarget(int presetIndex, int softInputLevel, int averageInputLevel, int loudInputLevel, int maxLevel, CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType)
        {
            var fittingFormula = VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>().GetFittingFormulaForPreset(presetIndex);
            return GetTarget(presetIndex, fittingFormula, softInputLevel, averageInputLevel, loudInputLevel, maxLevel, couplerMode, levelUnit, inputStimulusType);
        }

        /// <summary>
        /// Every public GetTarget overload ends here. The four levels are passed to the target
        /// generation service as one array in the order soft, average, loud, max. Without a bound
        /// hearing aid the result is null.
        /// </summary>
        private ITarget GetTarget(int presetIndex, FittingFormulaName fittingFormula, int softInputLevel, int averageInputLevel, int loudInputLevel, int maxLevel, CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, EnvironmentName environmentOverride = null)
        {
            if (VirtualHearingAid != null)
            {
                var targetsvc = VirtualHearingAid.GetComponent<ITargetGenerationService>();
                return targetsvc.GenerateTargetForFittingFormula(fittingFormula, presetIndex, new[] { softInputLevel, averageInputLevel, loudInputLevel, maxLevel }, couplerMode, levelUnit, inputStimulusType, environmentOverride: environmentOverride);
            }

            return null;
        }

        public ITarget GetStreamingTarget()
        {
            // The explicit null keeps the formula override empty, so the streaming controls'
            // current formula is used.
            return GetTarget(MecoModelInputSource.StreamingPreview, null);
        }

        private void OnFittingTargetsChanged()
        {
            ClearCachedTarget();
        }

        /// <summary>
        /// Also drops the auto real-ear measurement manager's cached target, so both caches reflect
        /// the same target change.
        /// </summary>
        private void ClearCachedTarget()
        {
            _cachedTarget = null;
            AutoRealEarMeasurementDataManager?.ClearCachedTarget();
        }

        [Shared.Framework.Components.WeakEvent("_featureStateChanged")]
        public event EventHandler FeatureStateChanged;

        [Shared.Framework.Components.WeakEvent("_fittingDataChanged")]
        public event EventHandler<FittingDataChangedEventArgs> FittingDataChanged;

        private int _fittingDataChangedInvokeCount = 0;
        private readonly object _fittingDataChangedLock = new object();
        /// <summary>
        /// Raising must happen on the invoker's thread. A call from another thread increments a
        /// counter and posts a wrapped copy of the args. Each posted copy decrements the counter,
        /// and only the one that brings it to zero raises the event, so a burst collapses into one
        /// notification. For example, three off-thread calls set the count to 3, the first two
        /// posted copies reduce it to 2 and 1 silently, and the third reaches 0 and fires. A call
        /// already on the right thread always fires.
        /// </summary>
        private void OnFittingDataChanged(FittingDataChangedEventArgs e)
        {
            if (_beginInvoker.InvokeRequired)
            {
                lock (_fittingDataChangedLock)
                {
                    _fittingDataChangedInvokeCount++;
                }

                _beginInvoker.BeginInvoke(() => OnFittingDataChanged(new InvokedFittingDataChangedEventArgs(e)));
                return;
            }

            bool invokeEvent;
            if (e is InvokedFittingDataChangedEventArgs)
            {
                lock (_fittingDataChangedLock)
                {
                    // Guards against going below zero, so the count stays non-negative.
                    if (_fittingDataChangedInvokeCount > 0)
                    {
                        _fittingDataChangedInvokeCount--;
                    }

                    invokeEvent = (_fittingDataChangedInvokeCount == 0);
                }
            }
            else
            {
                invokeEvent = true;
            }

            if (invokeEvent)
            {
                FittingDataChanged?.Invoke(this, e);
            }
        }

        [Shared.Framework.Components.WeakEvent("_transactionsCompleted")]
        public event EventHandler TransactionsCompleted;

        public IDisposable CreateEventTransaction(IEventTransactionContext context)
        {
            return _transactionManager.CreateEventTransaction(context);
        }

        /// <summary>
        /// The hook is built with the suppression transaction type by default, so fitting data
        /// notifications are deferred for its duration.
        /// </summary>
        public EventTransactionHook CreateTransactionHook(Action hookAction, TransactionType transactionType = TransactionType.FittingDataChangedSupression)
        {
            return new EventTransactionHook(_transactionManager, transactionType, hookAction);
        }

        public IDisposable CreateEventTransaction()
        {
            return CreateEventTransaction(null);
        }

        /// <summary>
        /// Only completed transactions that carry the suppression flag release deferred work:
        /// subscribers to TransactionsCompleted hear first, then pending flags are turned into a
        /// FittingDataChanged event. Once the manager is disposed, completions are ignored.
        /// </summary>
        private void TransactionManager_TransactionComplete(object sender, EventTransactionCompleteEventArgs e)
        {
            if (_transactionManager.IsDisposed)
                return;

            // change notification currently doesn't handle other transaction types
            if (e.CompletedTransactionType.HasFlag(TransactionType.FittingDataChangedSupression))
            {
                var tch = TransactionsCompleted;
                tch?.Invoke(this, EventArgs.Empty);
                FirePendingEvents();
            }
        }
        /// <summary>
        /// Wrapping both calls in one transaction lets both flags be set before firing, so
        /// listeners get one event reporting model and targets changed rather than two.
        /// </summary>
        public void ForceModelAndTargetsChangedEvent()
        {
            using (CreateEventTransaction())
            {
                ForceModelCurvesChangedEvent();
                ForceTargetsChangedEvent();
            }
        }

        /// <summary>
        /// Marks targets as changed; the event fires now unless a suppressing transaction is
        /// active, in which case the flag waits for that transaction to complete.
        /// </summary>
        public void ForceTargetsChangedEvent()
        {
            _targetsChangedPending = true;
            if (_transactionManager.ActiveTransactionType.HasAnyFlag(TransactionType.FittingDataChangedSupression) == false)
            {
                FirePendingEvents();
            }
        }

        /// <summary>
        /// Same deferral rule as ForceTargetsChangedEvent. While this flag is set, GetModelCurves
        /// returns default instead of possibly stale cached curves.
        /// </summary>
        public void ForceModelCurvesChangedEvent()
        {
            _modelCurvesChangedPending = true;
            if (_transactionManager.ActiveTransactionType.HasAnyFlag(TransactionType.FittingDataChangedSupression) == false)
            {
                FirePendingEvents();
            }
        }

        /// <summary>
        /// Pending flags gathered between notifications and reported together as one
        /// FittingDataChangedEventArgs by FirePendingEvents.
        /// </summary>
        private bool _pendingBestFit = false;
        private bool _modelCurvesChangedPending = false;
        private bool _targetsChangedPending = false;
        private bool _currentPresetChangedPending = false;

        public bool UseDisplaySmoothing
        {
            get
            {
                return _useDisplaySmoothing;
            }
            set
            {
                // Smoothing changes how curves are shown, so the cached curves are invalidated
                // through the model-change path.
                _useDisplaySmoothing = value;

                ForceModelCurvesChangedEvent();
            }
        }

        /// <summary>
        /// Only sets the flag; the best-fit run is reported with the next FittingDataChanged event
        /// and reset after it.
        /// </summary>
        internal void NotifyBestFitRequested()
        {
            _pendingBestFit = true;
        }

        internal IEventTransactionManager TransactionManager
        {
            get { return _transactionManager; }
        }

        /// <summary>
        /// True while any notification that feeds FittingDataChanged is still unsent; the best-fit
        /// flag alone does not count.
        /// </summary>
        internal bool ChangedEventsPending
        {
            get { return _modelCurvesChangedPending || _targetsChangedPending || _currentPresetChangedPending; }
        }

        private bool _inFirePendingEvents = false;
        /// <summary>
        /// The re-entrancy guard makes a nested call, for example from a handler, return at once
        /// instead of firing a second time. The flags are read into locals and cleared first, and
        /// caches are dropped for targets and model curves, before one event carries the snapshot.
        /// The flags are cleared even when no hearing aid is bound and no event is raised. The
        /// finally block resets the guard and the best-fit flag even if a handler throws.
        /// </summary>
        internal void FirePendingEvents()
        {
            if (_inFirePendingEvents)
                return;

            _inFirePendingEvents = true;
            try
            {
                var targetsChanged = _targetsChangedPending;
                if (_targetsChangedPending)
                {
                    ClearCachedTarget();
                    _targetsChangedPending = false;
                }

                var bestFitRun = _pendingBestFit;
                _targetsChangedPending = false;

                var modelChanged = _modelCurvesChangedPending;
                if (_modelCurvesChangedPending)
                {
                    _cachedModelCurves.Clear();
                    _modelCurvesChangedPending = false;
                }

                var currentPresetChanged = _currentPresetChangedPending;
                _currentPresetChangedPending = false;

                // fire event, only if hearing aid object exists
                if (VirtualHearingAid != null)
                {
                    OnFittingDataChanged(new FittingDataChangedEventArgs(this, bestFitRun, targetsChanged, modelChanged, currentPresetChanged));
                }
            }
            finally
            {
                _inFirePendingEvents = false;
                _pendingBestFit = false;
            }
        }

        public event EventHandler<ValueChangedEventArgs<int>> CurrentPresetChanged;

        public event EventHandler UnbindComplete;

        private void OnUnbindComplete()
        {
            UnbindComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reports the preset that was current before the switch together with the new
        /// CurrentPresetIndex.
        /// </summary>
        internal void OnCurrentPresetChanged(int priorPreset)
        {
            CurrentPresetChanged?.Invoke(this, new ValueChangedEventArgs<int>(priorPreset, CurrentPresetIndex));
        }


        /// <summary>
        /// Provides a mechanism to retrieve a feature's meco control for a particular feature preset associated with a meco input source.
        /// </summary>
        /// <param name="inputSource">The modeling input source use to identify the feature preset index.</param>
        /// <returns>A feature's meco control.  The feature type is dependent upon the IMecoFeaturePresetInfo associated with the inputSource.</returns>
        public IMecoControls GetMecoControls(MecoModelInputSource inputSource)
        {
            // Streaming preview reads the streaming feature's own controls, and either component
            // being absent yields null.
            if (inputSource == MecoModelInputSource.StreamingPreview)
            {
                return VirtualHearingAid?.GetComponent<IStreamingFeature>()?.StreamingMecoControls;
            }

            var presetIndex = inputSource.ToOptionalPresetIndex();
            if (presetIndex != null)
            {
                return VirtualHearingAid?.GetComponent<IMecoFeature>().FeaturePresets[presetIndex.Value];
            }

            // Reached only for sources that map neither to streaming nor to a preset index.
            throw new ArgumentOutOfRangeException("inputSource", inputSource, null);
        }

        public FittingPreset FittingPreset { get; private set; }

        public Side Side { get; private set; }

        public IFittingDataManager FittingDataManager { get; private set; }

        public IVirtualHearingAid VirtualHearingAid { get; private set; }

        public FittingInstrumentSource Source { get; private set; }

        public bool WasOriginallyLive { get; private set; }

        public ISideCommunicationsServiceProvider SideCommServices { get; private set; }

        public ICommunicationsServiceProvider CommServices { get; private set; }

        public IBestFitter BestFitter
        {
            get
            {
                return _bestFitter;
            }
        }

        public IModelAndTargetParameters ModelAndTargetParameters { get; }

        public MaxStableGainDataProvider MaxStableGainDataProvider { get; private set; }

        public AcousticOptionsSideManager AcousticOptionSideManager { get; }
        
        public ReceiverChangeSideManager ReceiverChangeSideManager { get; }

        public MuteSideManager MuteSideManager { get; }

        public DataLogSideManager DataLogSideManager { get; private set; }

        public ITinnitusSideManager TinnitusManager
        {
            get
            {
                return _tinnitusManager;
            }
        }

        public SelfDiagnosisSideManager SelfDiagnosisSideManager { get; }

        public AutoRealEarMeasurementDataManager AutoRealEarMeasurementDataManager { get;  }

        private FittingInstrumentDetailsDisplayAdapter _detailsDisplayAdapter;
        public IFittingInstrumentDetailsDisplayAdapter DetailsDisplayAdapter
        {
            get
            {
                return _detailsDisplayAdapter;
            }
        }

        /// <summary>
        /// Rebuilt on each BindToInstrument with one entry for every product preset index of the
        /// bound hearing aid, and null before the first bind.
        /// </summary>
        public Dictionary<int, FeatureProxyPreset> FeatureProxyPresets { get; private set; }

        /// <summary>
        /// Pair of per-preset adjustment proxies created in BindToInstrument: one environment
        /// adjustment with the standard filter and one phone-offset adjustment filtered to phone
        /// offsets only. Disposing the pair disposes both, and either may be null.
        /// </summary>
        public class FeatureProxyPreset : IDisposable
        {
            public PresetEnvironmentAdjustment NGMemoryEnvironmentAdjustmentProxy_Standard { get; set; }
            public PhoneOffsetAdjustment NGPhoneOffsetAdjustment_PhoneOffsetsOnly { get; set; }
            public void Dispose()
            {
                NGMemoryEnvironmentAdjustmentProxy_Standard?.Dispose();
                NGPhoneOffsetAdjustment_PhoneOffsetsOnly?.Dispose();
            }
        }

        public int ProductBandwidth
        {
            get
            {
                // Falls back to 8000 when no hearing aid is bound.
                return VirtualHearingAid?.ChannelConfiguration.GetProductBandwidthInHz() ?? 8000;
            }
        }

        private IMarketedHearingAidController _marketedHearingAidController;
        public IMarketedHearingAidController MarketedHearingAidController
        {
            get { return _marketedHearingAidController; }
            private set
            {
                // The changed event fires only when the reference actually differs, so setting the
                // same controller again is silent.
                if (_marketedHearingAidController != value)
                {
                    _marketedHearingAidController = value;
                    MarketedHearingAidControllerChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler MarketedHearingAidControllerChanged;

        IIndicatorPhraseNameProvider IndicatorPhraseNameProvider
        {
            get { return _indicatorPhraseNameProvider; }
            // Moves the phrase-name subscription from the old provider to the new one, so at most
            // one provider is listened to; assigning null just unsubscribes.
            set
            {
                if (_indicatorPhraseNameProvider != null)
                {
                    _indicatorPhraseNameProvider.IndicatorPhraseNameChanged -= IndicatorPhraseNameChangedEventHandler;
                }
                _indicatorPhraseNameProvider = value;
                if (_indicatorPhraseNameProvider != null)
                {
                    _indicatorPhraseNameProvider.IndicatorPhraseNameChanged += IndicatorPhraseNameChangedEventHandler;
                }
            }
        }

        /// <summary>
        /// Can be called again on an already bound instrument. The old hearing aid and controller
        /// subscriptions are removed first, then each manager is rebound to the new hearing aid or
        /// to this instrument before events are subscribed again. Existing proxy presets are
        /// disposed and replaced by a fresh set for every product preset index. For a cloud source
        /// whose current preset is enabled, the preset name is pushed to the cloud presets manager
        /// straight away.
        /// </summary>
        public void BindToInstrument(IMarketedHearingAidController mhac, IVirtualHearingAid vha, FittingInstrumentSource source,
            bool wasOriginallyLive, FirmwareVersion firmwareVersion, int? ricCableSize, string otherSideSerialNumber)
        {
            if (VirtualHearingAid != null)
            {
                UnbindFromVirtualHearingAidEvents();
                UnbindFromHearingAidControllerEvents();
                LogFittingInstrumentInfo("Unbinding from Fitting Instrument");
            }
            MarketedHearingAidController = mhac;
            VirtualHearingAid = vha;
            Source = source;
            WasOriginallyLive = wasOriginallyLive;
            _firmwareVersion = firmwareVersion;
            OtherSideSerialNumber = otherSideSerialNumber;
            _bestFitter.BindToInstrument(VirtualHearingAid);
            MuteSideManager.BindToInstrument(VirtualHearingAid);
            _environmentManager.BindToInstrument(this);
            MaxStableGainDataProvider.BindToInstrument(VirtualHearingAid);
            AcousticOptionSideManager.BindToInstrument(this);
            ReceiverChangeSideManager.BindToInstrument(this, ricCableSize);
            DataLogSideManager.BindToInstrument(this);
            ModelAndTargetParameters.BindToInstrument(VirtualHearingAid);
            SelfDiagnosisSideManager.BindToInstrument(this);
            _tinnitusManager.BindToInstrument(this);
            AutoRealEarMeasurementDataManager.BindToInstrument(this);
            _detailsDisplayAdapter.BindToInstrument(this);
            BindToVirtualHearingAidEvents();
            BindToHearingAidControllerEvents();
            LogFittingInstrumentInfo("Binding to Fitting Instrument");
            // CloudInformation may have been set before binding; this binds it to the new
            // controller and firmware version.
            CloudInformation?.BindToAid(MarketedHearingAidController, FirmwareVersion, CommServices.CommunicationsManager.TaskRunner);
            FeatureProxyPresets?.ForEach(item => item.Value.Dispose());
            FeatureProxyPresets = new Dictionary<int, FeatureProxyPreset>();
            foreach (var presetIndex in VirtualHearingAid.GetProductIndicesForInstrument())
            {
                FeatureProxyPresets.Add(presetIndex, new FeatureProxyPreset()
                {
                    NGMemoryEnvironmentAdjustmentProxy_Standard = PresetEnvironmentAdjustment.Create(this,
                        PresetUtils.GetEnvironmentsAdjustment(vha, presetIndex), presetIndex,
                        PresetAdjustmentFilter.Standard, true),
                    NGPhoneOffsetAdjustment_PhoneOffsetsOnly = PhoneOffsetAdjustment.Create(this,
                            PresetUtils.GetEnvironmentsAdjustment(vha, presetIndex), presetIndex,
                            PresetAdjustmentFilter.PhoneOffsetsOnly)
                });
            }

            var crosFeature = VirtualHearingAid?.GetComponent<ICrosFeature>();
            // Defaults to None when the hearing aid has no CROS feature.
            CrosDeviceType = crosFeature?.CrosDeviceType ?? CrosDeviceType.None;

            if (Source == FittingInstrumentSource.Cloud && vha.IsPresetEnabled(CurrentPresetIndex))
            {
                // Fitting presets are named by their indicator phrase, while other enabled presets
                // use the name of the loaded cloud custom preset.
                string name = vha.IsFittingPreset(CurrentPresetIndex)
                    ? IndicatorPhraseNameProvider?.GetIndicatorPhraseName(CurrentPresetIndex)
                    : CloudInformation?.CurrentlyLoadedCustomPresetName;

                CommServices.GetInterface<IFittingServices>().CloudPresetsManager.OnCurrentPresetNameChanged(name);
            }
        }

        public CrosDeviceType CrosDeviceType { get; private set; }

        private void BindToVirtualHearingAidEvents()
        {
            // Besides the undo item, the model and target service events drive the model and
            // target pending flags. Assigning the phrase-name provider subscribes to its name
            // changes.
            _undoItem.BindToVirtualHearingAid(VirtualHearingAid);
            VirtualHearingAid.GetComponent<IModelingResponseService>().ModelChanged += ModelingSvc_ModelChanged;
            VirtualHearingAid.GetComponent<ITargetGenerationService>().Changed += TargetSvc_TargetChanged;
            IndicatorPhraseNameProvider = VirtualHearingAid.GetComponent<IIndicatorPhraseNameProvider>();
        }

        private void BindToHearingAidControllerEvents()
        {
            // Without a controller, for example for an offline instrument, no feature-state events
            // are received.
            if (MarketedHearingAidController != null)
            {
                MarketedHearingAidController.HearingAidController.FeatureStateChanged += OnFeatureStateChanged;
            }
        }

        private void UnbindFromVirtualHearingAidEvents()
        {
            if (VirtualHearingAid != null)
            {
                _undoItem.UnbindFromVirtualHearingAid();
                VirtualHearingAid.GetComponent<IModelingResponseService>().ModelChanged -= ModelingSvc_ModelChanged;
                VirtualHearingAid.GetComponent<ITargetGenerationService>().Changed -= TargetSvc_TargetChanged;
                IndicatorPhraseNameProvider = null;
                // The best fitter is unbound here as well, so it only holds a hearing aid while
                // one is bound.
                _bestFitter.UnbindFromInstrument();
            }
        }

        private void UnbindFromHearingAidControllerEvents()
        {
            if (MarketedHearingAidController != null)
            {
                MarketedHearingAidController.HearingAidController.FeatureStateChanged -= OnFeatureStateChanged;
            }
        }

        void ModelingSvc_ModelChanged(object sender, ModelChangedEventArgs e)
        {
            ForceModelCurvesChangedEvent();
        }

        void TargetSvc_TargetChanged(object sender, TargetChangedEventArgs e)
        {
            ForceTargetsChangedEvent();
        }

        private void CloudPresetsManagerOnCustomPresetLoadedIntoCurrentInstrument(object sender,
            RemoteProgramming.Args.CustomPresetLoadedIntoCurrentInstrumentEventArgs e)
        {
            // Only matters when the current preset is a custom preset: its curves are invalidated
            // and the new custom preset's name is published.
            if (VirtualHearingAid.IsCustomPreset(CurrentPresetIndex))
            {
                ForceModelCurvesChangedEvent();
                string presetName = CloudInformation?.GetCustomPresetNameByIdentifier(e.NewCustomPresetIdentifier);
                CommServices.GetInterface<IFittingServices>().CloudPresetsManager.OnCurrentPresetNameChanged(
                    presetName);
            }
        }

        /// <summary>
        /// Flushes pending flags before forwarding the feature-state change, unless a suppressing
        /// transaction is deferring them.
        /// </summary>
        private void OnFeatureStateChanged(object sender, EventArgs e)
        {
            if (_transactionManager.ActiveTransactionType.HasAnyFlag(TransactionType.FittingDataChangedSupression) == false)
            {
                FirePendingEvents();
            }

            FeatureStateChanged?.Invoke(this, e);
        }

        private void LogFittingInstrumentInfo(string headerString)
        {
            FittingInfoLogger.LogFittingInformation(VirtualHearingAid, Side, headerString);
        }

        /// <summary>
        /// Any binaural change delivers this side's pending flags without checking for an active
        /// suppressing transaction.
        /// </summary>
        void FittingDataManager_BinauralFittingDataChanged(object sender, BinauralFittingDataChangedEventArgs e)
        {
            FirePendingEvents();
        }

        public int CurrentPresetIndex { get; private set; }

        /// <summary>
        /// Does nothing when the index is unchanged. The cached target is cleared before the
        /// transaction starts, so target reads during the switch use the new preset. The rest of
        /// the switch runs inside an event transaction created by this instrument's transaction
        /// manager.
        /// </summary>
        public async Task SetCurrentPresetIndexAsync(int newCurrentPresetIndex)
        {
            if (CurrentPresetIndex != newCurrentPresetIndex)
            {
                var priorPreset = CurrentPresetIndex;

                CurrentPresetIndex = newCurrentPresetIndex;
                ClearCachedTarget();

                using (CreateEventTransaction())
                {
                    await OnCurrentPresetChangedAsync(priorPreset).ConfigureAwait(false);
                }
            }
        }

        private async Task ActivatePresetIfLiveAsync(Action postAction)
        {
            // For a live instrument, the activation service receives postAction; otherwise it runs
            // at once, so the mute update happens in both cases.
            if (CanCommunicateWithLiveInstrument)
            {
                await SideCommServices.GetInterface<IFittingInstrumentActivatePresetServices>()
                    .AttemptActivateCurrentPresetAsync(postAction).ConfigureAwait(false);
            }
            else
            {
                postAction?.Invoke();
            }
        }

        /// <summary>
        /// The order is activate preset and update mute, publish the preset name, set the
        /// current-preset pending flag, rebind FittingPreset to the new index, then raise
        /// CurrentPresetChanged with the prior index.
        /// </summary>
        private async Task OnCurrentPresetChangedAsync(int priorPreset)
        {
            await ActivatePresetIfLiveAsync(() => { MuteSideManager.UpdateMuteOnCurrentPresetChange(); }).ConfigureAwait(false);
            // The name is published only for enabled presets: the indicator phrase for fitting
            // presets, otherwise the loaded custom preset name.
            if (VirtualHearingAid.IsPresetEnabled(CurrentPresetIndex))
            {
                string name = VirtualHearingAid.IsFittingPreset(CurrentPresetIndex) ? IndicatorPhraseNameProvider?.GetIndicatorPhraseName(CurrentPresetIndex) : CloudInformation?.CurrentlyLoadedCustomPresetName;

                CommServices.GetInterface<IFittingServices>().CloudPresetsManager.OnCurrentPresetNameChanged(name);
            }
           
            _currentPresetChangedPending = true;
            FittingPreset.BindToPreset(CurrentPresetIndex);
            OnCurrentPresetChanged(priorPreset);
        }

        public IEnumerable<int> GetAllEditablePresets()
        {
            // Null, not empty, when no hearing aid is bound.
            return VirtualHearingAid != null ? PresetUtils.GetAllEditablePresets(IsCustomPresetLoaded(), VirtualHearingAid) : null;
        }

        /// <summary>
        /// Keeps the editable presets for which the max-stable-gain provider reports feedback. A
        /// bound hearing aid is needed, because otherwise GetAllEditablePresets returns null.
        /// </summary>
        public IEnumerable<int> GetAllPresetsWithPotentialFeedback()
        {
            List<int> result = new List<int>();

            foreach (var preset in GetAllEditablePresets())
            {
                if (MaxStableGainDataProvider.DoesFeedbackExistForPreset(preset))
                {
                    result.Add(preset);
                }
            }

            return result;
        }

        public bool IsPresetEnabled(int presetIndex)
        {
            return VirtualHearingAid.IsPresetEnabled(presetIndex);
        }

        public bool IsCurrentPresetEnabled()
        {
            return IsPresetEnabled(CurrentPresetIndex);
        }

        public bool IsCustomPresetLoaded()
        {
            return CloudInformation?.IsCustomPresetLoaded ?? false;
        }

        private FittingInstrumentCloudInformation _cloudInformation = null;
        public FittingInstrumentCloudInformation CloudInformation
        {
            get
            {
                return _cloudInformation;
            }
            // The old value is unbound from its controller, and the new one is bound only when a
            // controller is present; otherwise BindToInstrument binds it later.
            set
            {
                _cloudInformation?.UnbindFromMarketedHearingAidController();
                _cloudInformation = value;
                if (MarketedHearingAidController != null)
                {
                    _cloudInformation?.BindToAid(MarketedHearingAidController, FirmwareVersion, CommServices.CommunicationsManager.TaskRunner);
                }
            }
        }

        public IAudiogram Audiogram
        {
            get
            {
                return VirtualHearingAid?.GetComponent<IPatientInformationFeature>().GetAudiogramForSide(Side);
            }
        }

        void IndicatorPhraseNameChangedEventHandler(object sender, IndicatorPhraseNameChangedEventArgs e)
        {
            // Only a rename of the current preset is sent to the cloud presets manager.
            if (e.PresetIndex == CurrentPresetIndex)
            {
                CommServices.GetInterface<IFittingServices>().CloudPresetsManager
                    .OnCurrentPresetNameChanged(e.IndicatorPhraseName);
            }
        }

        public string SerialNumber
        {
            get
            {
                // Only instruments that were originally live report a serial number; all others
                // return null.
                return WasOriginallyLive
                    ? VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>()?.SerialNumber
                    : null;
            }
        }

        public string OtherSideSerialNumber { get; private set; }

        private FirmwareVersion _firmwareVersion = null;
        public FirmwareVersion FirmwareVersion
        {
            get
            {
                // For live or cloud sources the version is reread from the communications
                // manager's device model on each access and replaces the stored one. For other
                // sources the value stored by BindToInstrument is returned.
                if (Source.IsLiveOrCloud())
                {
                    _firmwareVersion = CommServices.CommunicationsManager.GetDeviceModel(Side)?.FirmwareVersion;
                }

                return _firmwareVersion;
            }
        }

        private void FittingConnectionStatusProvider_FittingConnectionStatusChanged(object sender, FittingConnectionStatusEventArgs e)
        {
            // On connection the controller may have changed, so it is refreshed. For a cloud
            // source the current preset's name is then published, in the same way as in
            // BindToInstrument.
            if (e.NewStatus == FittingConnectionStatus.Connected)
            {
                var mhac = CommServices.CommunicationsManager?.GetDeviceModel(Side).MarketedHearingAidController;
                if (mhac != null)
                {
                    UpdateMarketedHearingAidController(mhac);
                }

                if (Source == FittingInstrumentSource.Cloud && VirtualHearingAid.IsPresetEnabled(CurrentPresetIndex))
                {
                    string name = VirtualHearingAid.IsFittingPreset(CurrentPresetIndex)
                        ? IndicatorPhraseNameProvider?.GetIndicatorPhraseName(CurrentPresetIndex) 
                        : CloudInformation?.CurrentlyLoadedCustomPresetName;

                    CommServices.GetInterface<IFittingServices>().CloudPresetsManager.OnCurrentPresetNameChanged(name);
                }
            }

            // The detailed status is reduced to connected or disconnected, and the event is raised
            // only when that reduced state flips.
            if (e.NewStatus.IsConnected() != e.OldStatus.IsConnected())
            {
                var oldStatus = e.OldStatus.IsConnected() ? InstrumentConnectionStatus.Connected : InstrumentConnectionStatus.Disconnected;
                var newStatus = e.NewStatus.IsConnected() ? InstrumentConnectionStatus.Connected : InstrumentConnectionStatus.Disconnected;

                InstrumentConnectionStatusChanged?.Invoke(this, new InstrumentConnectionStatusEventArgs(oldStatus, newStatus));
            }

            // Raised both on entering and on leaving the live-disconnected status.
            if (e.OldStatus == FittingConnectionStatus.LiveDisconnected || e.NewStatus == FittingConnectionStatus.LiveDisconnected)
            {
                LiveDisconnectedModeChanged?.Invoke(this, new LiveDisconnectedModeChangedEventArgs(e.NewStatus));
            }
        }

        private void FittingConnectionStatusProvider_MarketedHearingAidControllerChanged(object sender, EventArgs e)
        {
            var mhac = CommServices.CommunicationsManager?.GetDeviceModel(Side).MarketedHearingAidController;
            if (mhac != null)
            {
                UpdateMarketedHearingAidController(mhac);
            }
        }

        private void UpdateMarketedHearingAidController(IMarketedHearingAidController mhac)
        {
            // The swap happens only when a hearing aid is bound and the instrument is connected
            // and in fitting; otherwise the new controller is ignored.
            if (VirtualHearingAid != null && SideCommServices.GetInterface<ISideConnectionStatusServices>().IsInstrumentConnectedAndInFitting)
            {
                UnbindFromHearingAidControllerEvents();
                MarketedHearingAidController = mhac;
                BindToHearingAidControllerEvents();
                CloudInformation?.BindToAid(mhac, FirmwareVersion, CommServices.CommunicationsManager.TaskRunner);
                // Posted through the invoker, so model and target listeners are refreshed on the
                // invoker's thread after the swap.
                _beginInvoker.BeginInvoke(ForceModelAndTargetsChangedEvent);
            }
        }

        [Shared.Framework.Components.WeakEvent("_connectedStatusChanged")]
        public event EventHandler<InstrumentConnectionStatusEventArgs> InstrumentConnectionStatusChanged;

        [Shared.Framework.Components.WeakEvent("_liveDisconnectedModeChanged")]
        public event EventHandler<LiveDisconnectedModeChangedEventArgs> LiveDisconnectedModeChanged;

        public bool CanCommunicateWithLiveInstrument
        {
            get
            {
                return SideCommServices.GetInterface<ISideConnectionStatusServices>().IsInstrumentConnectedAndInFitting;
            }
        }

        /// <summary>
        /// Returns the feature command services only when the live instrument can be reached. A
        /// live or cloud instrument that cannot be reached is switched into live-disconnected mode,
        /// and null is returned in every case except the connected one.
        /// </summary>
        public IBinauralFeatureCommandServices GetUsableFeatureCommandServices()
        {
            if (CanCommunicateWithLiveInstrument)
            {
                return SideCommServices.GetInterface<IBinauralFeatureCommandServices>();
            }
            else if (Source.IsLiveOrCloud())
            {
                SideCommServices.GetInterface<ISideConnectionStatusServices>().ForceLiveDisconnectedMode();
            }
            return null;
        }

        /// <summary>
        /// Marker type, holding the same values as the args it copies, by which
        /// OnFittingDataChanged recognises calls it posted itself and counts them down.
        /// </summary>
        private class InvokedFittingDataChangedEventArgs : FittingDataChangedEventArgs
        {
            internal InvokedFittingDataChangedEventArgs(FittingDataChangedEventArgs e)
                : base(e.ChangedInstrument, e.BestFitWasRun, e.TargetsChanged, e.ModelChanged, e.CurrentPresetChanged)
            {
            }
        }
    }
}
