namespace ProFit.Application.FittingLogicCore
{
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.EAModel;
    using PRINOZO.Common.EAModel.AcousticTranslations;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Serialization;
    using PRINOZO.App.HearingAid;
    using PRINOZO.Fitting.HearingAid;
    using PRINOZO.Fitting.Services;
    using PRINOZO.Fitting.Services.LEAudioDevice;
    using PRINOZO.Fitting.Services.DataLog;
    using PRINOZO.FCP.Programmers;
    using ProFit.Application.FittingLogicCore.AutoFit;
    using ProFit.Application.FittingLogicCore.EventTransactions;
    using ProFit.Application.FittingLogicCore.Managers;
    using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
    using ProFit.Application.FittingLogicCore.Managers.DataInjection;
    using ProFit.Application.FittingLogicCore.Managers.DataInjection.AutoFit;
    using ProFit.Application.FittingLogicCore.RealTime;
    using ProFit.Application.FittingLogicCore.SessionNotes;
    using ProFit.Controls.CustomMessageCore;
    using ProFit.DataTracking;
    using ProFit.DataTracking.DataTrackingObjects;
    using ProFit.Framework.Communications;
    using ProFit.Framework.Communications.FittingInterfacesAndTypes;
    using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;
    using ProFit.Framework.Components;
    using IBeginInvoke = ProFit.Framework.Components.IBeginInvoke;
    using ProFit.Framework.Preferences.UserPreferencesLogicCore;
    using ProFit.Framework.Undo;
    using ProFit.Framework.Utils;
    using ProFit.OfficeSystem;
    using ProFit.Resources.GlobalResources;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.Accessories;
    using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
    using PRINOZO.VirtualFitting.Features.PatientInfo;
    using PRINOZO.VirtualFitting.HearingAid;
    using PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling;
    using Shared.Framework.Components;
    using Zenrovio.Inspire.Framework.FittingLogicCore;
    using Zenrovio.Inspire.Framework.FittingLogicCore.Telriria;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.VirtualFitting.Features;
    using PRINOZO.VirtualFitting.Features.Indicators;
    using PRINOZO.VirtualFitting.Services;
    using PRINOZO.TeldeLia.Definition.ProductStructures;

    /// <summary>Holds general information that is needed by all tabs.</summary>
    public class FittingDataManager : IDisposable, IFittingDataManager
    {
        #region Fields
        private readonly BinauralEventTransactionManager _binauralEventTransactionManager;
        private readonly FittingSide _supportedSide;
        private readonly IReadOnlyPair<IFittingInstrument> _fittingInstruments;  // this stores the left and right instruments, while supporting getting and setting based on Side
        private readonly IBeginInvoke _beginInvoker;
        private readonly ICommunicationsServiceProvider _commServices;
        private readonly InstrumentAlertWatch _instrumentAlertWatch;
        private readonly RealTimeManager _realTimeManager;
        private readonly RealTimeCaptureManager _realTimeCaptureManager;
        private readonly SelfDiagnosisManager _selfDiagnosisManager;
        private readonly VoiceIndicatorsDownloadManager _voiceIndicatorsDownloadManager;
        
        private WeakMulticastDelegate<EventHandler<SideEventArgs>> _instrumentChanged;
        private WeakMulticastDelegate<EventHandler<SideEventArgs>> _instrumentChanging;
        private WeakMulticastDelegate<EventHandler> _BinauralInstrumentChanged;
        private WeakMulticastDelegate<EventHandler> _receiverChangeCompleted;
        private WeakMulticastDelegate<EventHandler<BinauralFittingDataChangedEventArgs>> _binauralFittingDataChanged;
        private WeakMulticastDelegate<EventHandler> _binauralTransactionsCompleted;
        
        private readonly TargetTabUserPreferencesFacade _targetPrefs;
        private InputStimulusType                       _inputStimulus;
        private int                                     _binauralCorrection;
        private CouplerMode                             _coupler;
        private LevelUnit                               _levelUnit;
        
        private InSituAudiogramManager _inSituAudiogramManager;

        private WeakMulticastDelegate<EventHandler> _BackgroundInSituAudiogramChanged;
        private WeakMulticastDelegate<EventHandler> _AudiogramChanged;

        private bool                         _fittingSessionTrackingStarted;
        private FBCFeedbackAlertDataTracker  _fbcFeedbackAlertDataTracker;

        private readonly AutoCenterStrategyHandler _autoCenterStrategyHandler;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a pair of FittingInstruments.
        /// </summary>
        public IReadOnlyPair<IFittingInstrument> Instruments => _fittingInstruments;

        /// <summary>
        /// Gets the CommunicationsServiceProvider.
        /// </summary>
        public ICommunicationsServiceProvider CommServices => _commServices;

        /// <summary>
        /// Gets the product level instrument alert watch.
        /// </summary>
        public InstrumentAlertWatch InstrumentAlertWatch => _instrumentAlertWatch;

        public InstrumentHALockCodeWatch InstrumentHALockCodeWatch { get; }

        /// <summary>
        /// Gets the set of FittingSessionModeAudiograms: one left, one right.  This cannot contain an autofit audiogram.
        /// </summary>
        private Pair<IAudiogram> BackgroundAudiograms { get; } = new Pair<IAudiogram>();
        #endregion

        #region Constructor / Destructor and initialization

        /// <summary>Initializes a new instance of the <see cref="FittingDataManager"/> class.</summary>        
        /// <param name="beginInvoker">Class that calls BeginInvoke and is bound to the main thread</param>
        /// <param name="commServices">Communications services provider</param>
        /// <param name="supportedSides">Sides supported by the profit profile.</param>
        public FittingDataManager(IBeginInvoke beginInvoker, ICommunicationsServiceProvider commServices, FittingSide supportedSides)
        {
            _beginInvoker     = beginInvoker;
            _commServices     = commServices;
            _supportedSide    = supportedSides;
            this.AdjustmentEngine = new AdjustmentEngine();

            var leftFittingInstrument  = new FittingInstrument(Side.Left, CommServices, this, beginInvoker);
            var rightFittingInstrument = new FittingInstrument(Side.Right, CommServices, this, beginInvoker);

            _fittingInstruments = new Pair<IFittingInstrument>(leftFittingInstrument, rightFittingInstrument);
            // These are put in Pair format to make SIDE Operations a bit easier.
            IPair<IEventTransactionManager> leanTransactionMgrPair = _fittingInstruments.ViewFrom(supportedSides).Convert(fi => (fi as FittingInstrument).TransactionManager);
            _binauralEventTransactionManager   = new BinauralEventTransactionManager(leanTransactionMgrPair.Left, leanTransactionMgrPair.Right, GlobalFittingData.Instance.UndoMgr, AdjustmentEngine);
            _binauralEventTransactionManager.TransactionComplete += BinauralEventTransactionManager_TransactionComplete;

            _realTimeManager      = new RealTimeManager(CommServices.CommunicationsManager, beginInvoker);
            _realTimeCaptureManager = new RealTimeCaptureManager();
            
            _instrumentAlertWatch = new InstrumentAlertWatch(Instruments.Left, Instruments.Right);
            // This watch takes the right instrument first, while the alert watch above takes the
            // left first.
            InstrumentHALockCodeWatch = new InstrumentHALockCodeWatch(Instruments.Right, Instruments.Left);

            FBCInitializationManager = new FeedbackCancellerInitializationManager(_binauralEventTransactionManager, AdjustmentEngine);
            AutoFitManager           = new AutoFitManager(FBCInitializationManager, _binauralEventTransactionManager, CommServices.GetInterface<IFittingServices>(), AdjustmentEngine);
            FirmwareUpdateManager    = new FirmwareUpdateManager(this);
            AutoFitDataInjectionManager = new BinauralDataInjectionManager<MonauralAutoFitIntermediaryData>(_binauralEventTransactionManager, new AutoFitDataInjectionAdapterFactory());
            BinauralReceiverChangeManager = new BinauralReceiverChangeManager(_fittingInstruments.Convert(fi => fi.ReceiverChangeSideManager));
            _selfDiagnosisManager       = new SelfDiagnosisManager(this);
            _voiceIndicatorsDownloadManager = new VoiceIndicatorsDownloadManager(beginInvoker);
            SwapFitManager              = new SwapFitManager(this);
            UserControlDemoManager      = new UserControlDemoManager(commServices.CommunicationsManager.TaskRunner);
            AudioStreamingDemoManager   = new AudioStreamingDemoManager(commServices.CommunicationsManager.TaskRunner);
            GenerateToneSequenceManager = new GenerateToneSequenceManager(this);
            _targetPrefs                = new TargetTabUserPreferencesFacade();
            
            _targetPrefs.TargetInputStimulusChanged += TargetPrefs_TargetInputStimulusChanged;
            _autoCenterStrategyHandler = new AutoCenterStrategyHandler(this);

            Instruments.Right.FittingDataChanged += FittingInstrument_FittingDataChanged;
            Instruments.Left.FittingDataChanged  += FittingInstrument_FittingDataChanged;
        }
        #endregion
        #region Monaural / Binaural Managers

        public BinauralDataInjectionManager<MonauralAutoFitIntermediaryData> AutoFitDataInjectionManager { get; }

        public IRealTimeManager RealTimeManager => _realTimeManager;

        public RealTimeCaptureManager RealTimeCaptureManager => _realTimeCaptureManager;

        public FeedbackCancellerInitializationManager FBCInitializationManager { get; }

        public AutoFitManager AutoFitManager { get; }

        public FirmwareUpdateManager FirmwareUpdateManager { get; }

        public BinauralReceiverChangeManager BinauralReceiverChangeManager { get; }

        public SelfDiagnosisManager SelfDiagnosisManager => _selfDiagnosisManager;

        public VoiceIndicatorsDownloadManager VoiceIndicatorsDownloadManager => _voiceIndicatorsDownloadManager;

        public GenerateToneSequenceManager GenerateToneSequenceManager { get; }

        // 042 FeedbackCancellationServicesProvider: the executor that runs the adaptive feedback intercept (AFI) on both aids; built on first use, like the tone sequence generator
        private FeatureCommandExecutor _activeFeedbackInterceptManager;
        public FeatureCommandExecutor ActiveFeedbackInterceptManager =>
            _activeFeedbackInterceptManager ??= new FeatureCommandExecutor(Instruments.Left, Instruments.Right, new AFICommandProxy(this));

        public SwapFitManager SwapFitManager { get; }

        public UserControlDemoManager UserControlDemoManager { get; }

        public AudioStreamingDemoManager AudioStreamingDemoManager { get; }

        /// <summary>Gets or sets the AdjustmentEngine.</summary>
        public AdjustmentEngine AdjustmentEngine { get; }

        /// <summary>Gets the winning name from either the left or right HA in the session.</summary>
        /// <param name="synonym">The key holding the name we wish to retrieve.</param>
        /// <param name="normalized">True if we wish to retrieve the normalized name instead of the display name.</param>
        /// <returns>The WinningTranslatedSynonym.</returns>
        public string GetWinningTranslatedSynonym(Synonyms synonym, bool normalized = false)
        {
            // The left side is asked first, so when both devices are bound the synonym always
            // comes from the left device. If neither side has a controller, the result is an empty
            // string.
            foreach (IHearingAidController hearingAidController in GetHearingAidController())
            {
                if (hearingAidController != null)
                {
                    return NGTranslationUtils.GetSynonym(synonym, hearingAidController, normalized);
                }
            }

            return string.Empty;
        }

        /// <summary>Returns an iterator that will fetch the HearingAidControllers for the dmo'd ha's.</summary>
        /// <returns>Enumerable of HearingAidControllers.</returns>
        private IEnumerable<IHearingAidController> GetHearingAidController()
        {
            yield return Instruments.Left.MarketedHearingAidController?.HearingAidController;
            yield return Instruments.Right.MarketedHearingAidController?.HearingAidController;
        }

        /// <summary>Gets the audiogram composer of the session.</summary>
        public IAudiogramComposer AudiogramComposer { get; private set; }

        #endregion

        #region Instrument related

        /// <summary>Allows the local system to bind to a new Instrument.</summary>
        /// <param name="side">The ear of the new Instrument.</param>
        /// <param name="mhac">The internal representation of a given Instrument.</param>
        /// <param name="vha">The new Instrument's virtual hearing aid.</param>
        /// <param name="source">The session type to which the Instrument is being bound.</param>
        /// <param name="wasOriginallyLive">Was this Ha from a retrieved session?</param>
        /// <param name="audiogramComposer">The audiogram composer</param>
        /// <param name="isSwapFit">we just hotswapped</param>
        /// <param name="firmwareVersion">Firmware version includes HW</param>
        /// <param name="autoFitPersistenceDTO">DTO containing information needed by AutoFitManager</param>
        public void BindToInstrument(
            Side side,
            IMarketedHearingAidController mhac,
            IVirtualHearingAid vha,
            FittingInstrumentSource source,
            bool wasOriginallyLive,
            IAudiogramComposer audiogramComposer,
            bool isSwapFit,
            FirmwareVersion firmwareVersion,
            int? ricCableSize,
            string otherSideSerialNumber,
            MonauralAutoFitOperationSessionData autoFitPersistenceDTO
            )
        {
            IFittingInstrument instrument = Instruments[side];

            // Listeners are warned before any binding work starts, so they can release state tied
            // to the previous device on this side.
            OnInstrumentChanging(side);

            // stateless services setup
            instrument.BindToInstrument(mhac, vha, source, wasOriginallyLive, firmwareVersion, ricCableSize, otherSideSerialNumber);

            // voice indicators
            VoiceIndicatorsDownloadManager.BindToInstrument(instrument, isSwapFit);

            // stateful services setup
            _realTimeManager.BindToInstrument(instrument);
            _realTimeCaptureManager.Initialize(RealTimeManager, this, instrument.Source.IsLoadedSession());

            // Demo stuff
            UserControlDemoManager.BindToInstrument(instrument);
            AudioStreamingDemoManager.BindToInstrument(instrument);

            // Misc
            AdjustmentEngine.BindToInstrument(instrument);
            FBCInitializationManager.BindToInstrument(instrument, side);
            // The null check does nothing useful here. The constructor always assigns
            // AutoFitManager, and the property has no setter.
            AutoFitManager?.BindToInstrument(instrument, side, autoFitPersistenceDTO);
            AutoFitDataInjectionManager.BindToComponent(side, mhac);
            // The composer passed in replaces the session-wide one on every bind. A null argument
            // throws here, after the earlier managers have already been bound to the instrument.
            AudiogramComposer = audiogramComposer.ThrowIfNull(nameof(audiogramComposer));

            // The three session-wide settings are copied from the newly bound instrument inside
            // one transaction. Each setter writes to both instruments, so without the transaction
            // every assignment would fire its own change notifications.
            using (instrument.CreateEventTransaction())
            {
                //moved these settings after the loading is complete to avoid the list getting set into a weird state.
                Coupler = instrument.ModelAndTargetParameters.Coupler;
                LevelUnit = instrument.ModelAndTargetParameters.LevelUnit;
                InputStimulus = instrument.ModelAndTargetParameters.InputStimulus;
            }
            // This subscription is added on every bind, and Dispose removes it once per supported
            // side. Binding the same side more than once therefore leaves extra subscriptions
            // behind, and each one forwards the same event.
            Instruments[side].ReceiverChangeSideManager.DeviceReceiverChangeCompleted += ReceiverChangeSideManager_DeviceReceiverChangeCompleted;

            /* Since the instrument may go from live to fake in a clone operation, we have to allow those
             * fake alerts to be generated for fitting.  Those alerts would then persist, but when the
             * actual clone of a real programmer HA took place any existing alert state would get wiped.
             */
            _instrumentAlertWatch.BindToInstrument(instrument);
            // InstrumentChanged is always raised on the thread that BeginInvoke targets. When
            // called from another thread it is queued, so listeners may run after this method has
            // already returned.
            if (_beginInvoker.InvokeRequired)
            {
                _beginInvoker.BeginInvoke(() => OnInstrumentChanged(side));
            }
            else
            {
                OnInstrumentChanged(side);
            }
        }

        #endregion

        #region InstrumentChanged event

        /// <summary>
        /// Identifies that the data manager has a new HA that can be accessed via the left tab.
        /// </summary>
        [WeakEvent("_instrumentChanged")]
        public event EventHandler<SideEventArgs> InstrumentChanged
        {
            add => WeakMulticastDelegate<EventHandler<SideEventArgs>>.Add(ref _instrumentChanged, value);
            remove => WeakMulticastDelegate<EventHandler<SideEventArgs>>.Remove(ref _instrumentChanged, value);
        }

        /// <summary>Fires when instrument has changed.</summary>
        /// <param name="side">Side of device changed.</param>
        private void OnInstrumentChanged(Side side)
        {
            _instrumentChanged?.Invoke(this, new SideEventArgs(side));
        }

        [WeakEvent("_instrumentChanging")]
        public event EventHandler<SideEventArgs> InstrumentChanging
        {
            add => WeakMulticastDelegate<EventHandler<SideEventArgs>>.Add(ref _instrumentChanging, value);
            remove => WeakMulticastDelegate<EventHandler<SideEventArgs>>.Remove(ref _instrumentChanging, value);
        }
        /// <summary>Fires when instrument is about to change.</summary>
        /// <param name="side">Side of device changing.</param>
        private void OnInstrumentChanging(Side side)
        {
            _instrumentChanging?.Invoke(this, new SideEventArgs(side));
        }
        #endregion

        #region BinauralInstrumentChanged event
        [WeakEvent("_BinauralInstrumentChanged")]
        public event EventHandler BinauralInstrumentChanged
        {
            add => WeakMulticastDelegate<EventHandler>.Add(ref _BinauralInstrumentChanged, value);
            remove => WeakMulticastDelegate<EventHandler>.Remove(ref _BinauralInstrumentChanged, value);
        }
        #endregion

        #region ReceiverChange events

        [WeakEvent("_receiverChangeCompleted")]
        public event EventHandler ReceiverChangeCompleted
        {
            add => WeakMulticastDelegate<EventHandler>.Add(ref _receiverChangeCompleted, value);
            remove => WeakMulticastDelegate<EventHandler>.Remove(ref _receiverChangeCompleted, value);
        }

        private void ReceiverChangeSideManager_DeviceReceiverChangeCompleted(object sender, EventArgs e)
        {
            // Simply pass through to the event to the BinauralManager
            _receiverChangeCompleted?.Invoke(sender, e);
        }
        #endregion

        #region Current Fit Side

        /// <summary>
        /// Gets the FittingSide that represents the live fit side.
        /// </summary>
        public FittingSide SupportedSide => _supportedSide;

        /// <summary>
        /// Sets the current preset for the hearing aid at the given side.
        /// </summary>
        /// <param name="side">Side of hearing aid.</param>
        /// <param name="presetIndex">Preset index to be set.</param>
        /// <returns>Result of set.</returns>
        public async Task SetCurrentPresetIndexAsync(Side side, int presetIndex)
        {
            await Instruments[side].SetCurrentPresetIndexAsync(presetIndex).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the current preset for the hearing aid at the given side.
        /// </summary>
        /// <param name="side">Side of hearing aid.</param>
        public int GetCurrentPresetIndex(Side side)
        {
            return Instruments[side].CurrentPresetIndex;
        }

        #endregion

        #region Transaction

        /// <inheritdoc />
        /// <summary>
        /// Send a binaural representation of all fitting data changed during a transaction to the listeners of the event.
        /// </summary>
        [WeakEvent("_binauralFittingDataChanged")]
        public event EventHandler<BinauralFittingDataChangedEventArgs> BinauralFittingDataChanged
        {
            add => WeakMulticastDelegate<EventHandler<BinauralFittingDataChangedEventArgs>>.Add(ref _binauralFittingDataChanged, value);
            remove => WeakMulticastDelegate<EventHandler<BinauralFittingDataChangedEventArgs>>.Remove(ref _binauralFittingDataChanged, value);
        }

        [WeakEvent("_binauralTransactionsCompleted")]
        public event EventHandler BinauralTransactionsCompleted
        {
            add => WeakMulticastDelegate<EventHandler>.Add(ref _binauralTransactionsCompleted, value);
            remove => WeakMulticastDelegate<EventHandler>.Remove(ref _binauralTransactionsCompleted, value);
        }

        private void OnBinauralFittingDataChanged(BinauralFittingDataChangedEventArgs e)
        {
            _binauralFittingDataChanged?.Invoke(this, e);
        }

        private void BinauralEventTransactionManager_TransactionComplete(object sender, EventTransactionCompleteEventArgs e)
        {
            // Only the completion of a suppressing transaction flushes the batched changes. Once
            // the transaction manager is disposed, completions are ignored so that no events are
            // raised during teardown.
            if (!_binauralEventTransactionManager.IsDisposed && e.CompletedTransactionType.HasFlag(TransactionType.FittingDataChangedSupression))
            {
                // take care of any remaining OTHER changes that are pending from the OTHER side
                _binauralTransactionsCompleted?.Invoke(this, EventArgs.Empty);
                // The completion notice goes out before the data-changed event, so handlers of
                // BinauralTransactionsCompleted run before the batched changes are delivered.
                FirePendingEvents();
            }
        }

        private readonly object                  _transactionChangesCollectionLock    = new object();
        private List<FittingDataChangedEventArgs> _changesInCurrentTransaction = new List<FittingDataChangedEventArgs>();
        
        private void FittingInstrument_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            // Changes can be raised by either instrument, so the shared list is only touched under
            // the lock. The same lock guards the swap in FirePendingEvents.
            lock (_transactionChangesCollectionLock)
            {
                _changesInCurrentTransaction.Add(e);
            }

            // Outside a suppressing transaction each change is reported as soon as it arrives.
            // Inside one, changes pile up until the transaction completes and
            // BinauralEventTransactionManager_TransactionComplete flushes them.
            if (!_binauralEventTransactionManager.ActiveTransactionType.HasAnyFlag(TransactionType.FittingDataChangedSupression))
            {
                FirePendingEvents();
            }
        }

        internal void FirePendingEvents()
        {
            // Binaural change notifications are held back until neither instrument reports pending
            // changed events, so listeners get one notification covering both sides instead of one
            // partial notification per side. If either side still has events pending, the
            // collected changes stay in the list for a later call.
            if (!(_fittingInstruments.Left as FittingInstrument).ChangedEventsPending && !(_fittingInstruments.Right as FittingInstrument).ChangedEventsPending)
            {
                // ReSharper disable once MergeConditionalExpression
                BinauralFittingDataChangedEventArgs eventArgs = null;

                // The list is swapped for a new one under the lock, so changes that arrive while
                // listeners run go into the next notification and are never lost or reported
                // twice. Listeners therefore get a list that this class no longer adds to.
                lock (_transactionChangesCollectionLock)
                {
                    eventArgs = new BinauralFittingDataChangedEventArgs(_changesInCurrentTransaction);
                    _changesInCurrentTransaction = new List<FittingDataChangedEventArgs>();
                }
                OnBinauralFittingDataChanged(eventArgs);
                // Deferred functions run only after every listener has seen the event, so work
                // queued by listeners sees the state that all of them have handled.
                eventArgs.RunDeferredFunctions();
            }
        }

        /// <summary>
        /// Creates an event transaction for the instrument(s) in a 'foreign' context to utilize the binaural event transaction.  See comment below.
        /// </summary>
        /// <param name="context">Event transaction context of the foreign usage.</param>
        /// <returns>IDisposable for wrapping in a using statement.</returns>
        // I have found it common that a transaction needs to be wrapped in a higher level event  transaction - for instance, when a way to make it easier to save/load or other operations that would want to only trigger
        // one event for a grouped LEAN event transaction that already has its own context.  But to merge them means you would not want the transaction manager to latch the previous context when the inner event transaction
        // context gets tossed upon the close of the LEAN event transaction.  So in du calls can be made to have it behave this one way.  I suppose this may be able to simply solve some other things, but its not obvious.
        public IDisposable CreateBinauralEventTransaction(IEventTransactionContext context)
        {
            return _binauralEventTransactionManager.CreateEventTransaction(context);
        }

        /// <summary>
        /// Allow acting on a transaction based on its end without taking responsibility for the transaction itself. Notes that 
        /// transactions can latch, so if you are requesting a transaction type completion that is already in progress, you will
        /// get on the completion of the containing one in which you latched, as expected.
        /// </summary>
        /// <param name="hookAction">Action to take when transaction type has completed.</param>
        /// <param name="registeredType">Transaction type whose completion triggers event.</param>
        /// <returns>IDisposable that can be wrapped in a using statement to scope the hook.</returns>
        public EventTransactionHook CreateTransactionHook(Action hookAction,
                                                          TransactionType registeredType = TransactionType.FittingDataChangedSupression)
        {
            return new EventTransactionHook(_binauralEventTransactionManager, registeredType, hookAction);
        }

        /// <summary>
        /// Creates an event transaction for the instrument(s) for the side(s) supported such that changed messages can be batched for later firing.
        /// </summary>
        /// <returns>IDisposable for wrapping in a using statement.</returns>
        public IDisposable CreateBinauralEventTransaction()
        {
            return CreateBinauralEventTransaction(null);
        }

        #endregion

        #region TargetMode

        /// <summary>
        /// Responds to any changes made to the target prefs.
        /// </summary>
        private void TargetPrefs_TargetInputStimulusChanged()
        {
            bool performAutoSet = true;
            // DefaultInputStimulusChanged fires only when the preference actually differs from the
            // current stimulus. Any handler can set PreventAutomaticChange to stop the automatic
            // change.
            if (InputStimulus != _targetPrefs.TargetInputStimulus)
            {
                DefaultInputStimulusChangedEventArgs eventArgs = new DefaultInputStimulusChangedEventArgs {NewDefaultInputStimulus = _targetPrefs.TargetInputStimulus};
                DefaultInputStimulusChanged?.Invoke(this, eventArgs);
                if (eventArgs.PreventAutomaticChange)
                {
                    performAutoSet = false;
                }
            }

            if (performAutoSet)
            {
                // The per-side override clears are grouped, so they produce one binaural change
                // notification.
                using (CreateBinauralEventTransaction())
                {
                    // The backing field is assigned directly rather than through InputStimulus, so
                    // the new value is not written onto the instruments. Clearing each side's
                    // override is what makes the instruments follow the default.
                    _inputStimulus = _targetPrefs.TargetInputStimulus;
                    Instruments.Right?.ModelAndTargetParameters.ClearInputStimulusOverride();
                    Instruments.Left?.ModelAndTargetParameters.ClearInputStimulusOverride();
                }
            }
        }

        /// <summary>Event which fires when input simulus change (bolus or staccato) is requested.</summary>
        public event EventHandler<DefaultInputStimulusChangedEventArgs> DefaultInputStimulusChanged;
        #endregion

        #region Public model input passthroughs.

        /// <summary >
        /// Gets or sets the stimulus type.
        /// </summary>
        /// <value >Desired stimulus input type.</value>
        public InputStimulusType InputStimulus
        {
            get
            {
                return _inputStimulus;
            }

            set
            {
                // The value is kept locally and then pushed to both sides one after the other.
                // Each side cannot be set on its own, so the getter returns the session-wide value
                // even while the two sides briefly differ.
                _inputStimulus = value;

                // You cannot set these at both sides together so we have to keep track of the current locally so that if this a one ops
                // you cannot get out of the resulting non-compliant state unless you set the changed parameter as well.
                Instruments.Right.ModelAndTargetParameters.InputStimulus = value;
                Instruments.Left.ModelAndTargetParameters.InputStimulus = value;
            }
        }

        /// <summary >
        /// Gets or sets the Binaural Correction.
        /// </summary>
        /// <value >Desired Binaural Correction.</value>
        public int BinauralCorrection
        {
            get
            {
                return _binauralCorrection;
            }

            set
            {
                // The same per-side write pattern as InputStimulus: the local copy is updated
                // first, then right, then left.
                _binauralCorrection = value;

                // You cannot set these at both sides together so we have to keep track of the current locally so that if this a one ops
                // you cannot get out of the resulting non-compliant state unless you set the changed parameter as well.
                Instruments.Right.ModelAndTargetParameters.BinauralCorrection = value;
                Instruments.Left.ModelAndTargetParameters.BinauralCorrection = value;
            }
        }

        /// <summary>
        /// Gets or sets the Coupler for ear drum estimates. This is tied to the fitting session so is kept outside the binaural transaction manager.
        /// </summary>
        public CouplerMode Coupler
        {
            get
            {
                return _coupler;
            }

            set
            {
                // The coupler is updated on the right side before the left. A listener that reads
                // both sides between the two writes sees them mismatched.
                _coupler = value;

                // You cannot set these at both sides together so we have to keep track of the current locally so that if this a one ops
                // you cannot get out of the resulting non-compliant state unless you set the changed parameter as well.
                Instruments.Right.ModelAndTargetParameters.Coupler = value;
                Instruments.Left.ModelAndTargetParameters.Coupler = value;
            }
        }

        /// <summary>
        /// Gets or sets the LevelUnit for target and REM display. This is tied to the fitting session so is kept outside the binaural transaction manager.
        /// </summary>
        public LevelUnit LevelUnit
        {
            get
            {
                return _levelUnit;
            }

            set
            {
                // The level unit is updated in the same right-then-left order as the other
                // session-wide settings.
                _levelUnit = value;

                // You cannot set these at both sides together so we have to keep track of the current locally so that if this a one ops
                // you cannot get out of the resulting non-compliant state unless you set the changed parameter as well.
                Instruments.Right.ModelAndTargetParameters.LevelUnit = value;
                Instruments.Left.ModelAndTargetParameters.LevelUnit = value;
            }
        }
        #endregion

        #region Audiogram handling
        /// <summary>
        /// Is the given audiogram side valid per the audiogram constraints?
        /// </summary>
        public bool IsAudiogramValid(Side side)
        {
            IAudiogram valueToValidate = AudiogramForSide(side);
            return valueToValidate != null && valueToValidate.IsValid(Instruments[side].ModelAndTargetParameters.FittingFormula);
        }

        /// <summary>
        /// Returns the audiogram currently in effect, meaning that what is set in the Primary in situ won't be returned here, but
        /// what is loaded into the target model will be. Since currently the HA target cannot get loudness curves in situ audiogram,
        /// that means we cannot support the in situ band level curves.
        /// </summary>
        public IAudiogram AudiogramForSide(Side side)
        {
            return Instruments[side].Audiogram;
        }

        /// <summary > Sets the audiogram on the data manager.</summary>
        /// <param name="audiogram">The audiogram.</param>
        /// <param name="side">The side.</param>
        /// <param name="mainAudiogramMode">Mode of incoming audiogram.</param>
        /// <param name="isExternalChange">Identifies whether the audiogram set was a result of an external change - e.g, the in situ audiogram screen.</param>
        public void SetMainAudiogram(IAudiogram audiogram, Side side, AudiogramMode mainAudiogramMode, bool isExternalChange)
        {
            // Order matters here. The composer is updated and AudiogramChanged fires first; the
            // background copy is refreshed next; the in-situ manager is told last. It therefore
            // sees an audiogram that is already in effect.
            AudiogramComposer.SetMainAudiogram(side, audiogram, mainAudiogramMode);
            OnAudiogramChanged();
            
            // An in-situ audiogram must never become the background audiogram, because the
            // background always holds the regular, manually entered curve.
            if (mainAudiogramMode != AudiogramMode.InSitu)
            {
                // Update the background in situ.
                SetBackgroundInSituAudiogram(side, audiogram);
            }

            InSituAudiogramManager.HandleAudiogramChange(side, audiogram, isExternalChange);
        }

        public AudiogramMode GetMainAudiogramMode(Side side)
        {
            // Before any instrument has been bound there is no composer, so the mode is reported
            // as None instead of throwing.
            if (AudiogramComposer == null)
            {
                return AudiogramMode.None;
            }

            return AudiogramComposer.GetMainAudiogramMode(side);
        }

        // Handle In-Situ
        public FittingAudiogram PrimaryInSituAudiogram => InSituAudiogramManager.PrimaryInSituAudiogram;

        /// <summary>
        /// Gets the in situ audiogram manager, creating it from the current audiograms of the supported sides on first use.
        /// </summary>
        public InSituAudiogramManager InSituAudiogramManager
        {
            get
            {
                // The manager is created lazily from copies of the audiograms in effect on first
                // access. Later audiogram changes do not rebuild it; they reach it only through
                // HandleAudiogramChange. A side that is not supported is given null.
                if (_inSituAudiogramManager == null)
                {
                    IAudiogram leftAudiogram  = SupportedSide.IsSideIncluded(FittingSide.Left) ? new Audiogram(AudiogramForSide(Side.Left)) : null;
                    IAudiogram rightAudiogram = SupportedSide.IsSideIncluded(FittingSide.Right) ? new Audiogram(AudiogramForSide(Side.Right)) : null;
                    _inSituAudiogramManager = new InSituAudiogramManager(leftAudiogram, rightAudiogram, this);
                }

                return _inSituAudiogramManager;
            }
        }

        #endregion

        #region In situ audiogram handling
        /// <summary>
        /// The method which controls setting in situ as a primary or away from in situ.
        /// </summary>
        /// <param name="side">side audiogram is to be set to</param>
        public void UsePrimaryInSituAudiogramInFitting(Side side)
        {
            AudiogramMode newMode = AudiogramMode.InSitu;

            // If we have a match, we will fire a reset rather than setting the initial In Situ
            if (CommonFittingDataFunctions.IsEntireUntranslatedAudiogramSideEqual(GetBackgroundAudiogramForSide(side), PrimaryInSituAudiogram.AudiogramForSide(side)))
            {
                newMode = AudiogramMode.Regular;
            }

            InSituAudiogramManager.UsePrimaryInSituAudiogramInFitting(side, newMode);
        }

        /// <summary>
        /// This method handles setting the main audiogram mode, particularly in the case of going from regular to In Situ, as opposed to the nuanced In Situ from the data bank
        /// Audiogram page.
        /// </summary>
        /// <param name="side">side whose mode is to be changed</param>
        /// <param name="mainAudiogramMode">DESIRED audiogram mode that was requested by user/application</param>
        public void SetMainAudiogramMode(Side side, AudiogramMode mainAudiogramMode)
        {
            // The current main audiogram is set again with only the mode changed. The
            // patient-information source is then updated to match, with InSitu mapped to InSitu
            // and every other mode mapped to Default.
            AudiogramComposer.SetMainAudiogram(side, AudiogramComposer.GetMainAudiogram(side), mainAudiogramMode);
            IPatientInformationFeature patientInformationFeature = Instruments[side].VirtualHearingAid.GetComponent<IPatientInformationFeature>();
            if (side == Side.Left)
            {
                patientInformationFeature.LeftAudiogramSource = GetSourceByMode(mainAudiogramMode);
            }
            else
            {
                patientInformationFeature.RightAudiogramSource = GetSourceByMode(mainAudiogramMode);
            }
        }

        private AudiogramSource GetSourceByMode(AudiogramMode mode)
        {
            // Every mode other than InSitu, including None and Regular, maps to the Default
            // source.
            return mode == AudiogramMode.InSitu ? AudiogramSource.InSitu : AudiogramSource.Default;
        }

        /// <summary >
        /// Sets the main audiogram as the primary in situ. This is called by the in situ audiogram screen so it cannot call SetMainAudiogram as
        /// it will cause an infinite loop. It also may trigger status updates, if appropriate. This will also apply primary insitu to the target
        /// and autofit the HA locking whether it is a realignment or initial in situ.
        /// </summary>
        /// <param name="side">The side, or the fitting side, if both sides being set together.</param>
        public void UsePrimaryInSituAudiogramInFittingAndBestFit(FittingSide side)
        {
            // Both sides are set inside one suppressing transaction, so their audiogram changes
            // and the best-fit update go to listeners as a single notification when the
            // transaction closes.
            EventTransactionContext context = new EventTransactionContext(TransactionType.FittingDataChangedSupression);
            using (_binauralEventTransactionManager.CreateTransactionOnSide(context, side))
            {
                AudiogramMode leftDesiredMode     = AudiogramMode.None; // desired mode for the left side
                AudiogramMode rightDesiredMode    = AudiogramMode.None; // desired mode for the right side

                // A side that is not being set keeps None as its desired mode. For a single side,
                // that side's mode is passed first and None is passed for the other side.
                if (side == FittingSide.Binaural)
                {
                    leftDesiredMode  = DoInSituAudiogramSet(Side.Left);
                    rightDesiredMode = DoInSituAudiogramSet(Side.Right);
                }
                else if (side == FittingSide.Left)
                {
                    leftDesiredMode = DoInSituAudiogramSet(side.ToSide());
                }
                else
                {
                    rightDesiredMode = DoInSituAudiogramSet(side.ToSide());
                }

                if (side == FittingSide.Binaural)
                {
                    DoUpdateInSituAudiogramManagerOfBestFit(FittingSide.Binaural, leftDesiredMode, rightDesiredMode);
                }
                else
                {
                    DoUpdateInSituAudiogramManagerOfBestFit(side, side == FittingSide.Right ? rightDesiredMode : leftDesiredMode, AudiogramMode.None);
                }
            }

            // The undo history is cleared after the in-situ best fit, so undo can never step back
            // across it.
            GlobalFittingData.Instance.UndoMgr.ClearStacks();
        }

        private void DoUpdateInSituAudiogramManagerOfBestFit(FittingSide side, AudiogramMode audiogramMode, AudiogramMode otherSideAudiogramMode)
        {
            InSituAudiogramManager.UsePrimaryInSituAudiogramInFittingAndBestFit(side, audiogramMode, otherSideAudiogramMode);
        }

        private AudiogramMode DoInSituAudiogramSet(Side side)
        {
            AudiogramMode mode = AudiogramMode.InSitu;

            // If we have a non-match, we will set the initial In Situ rather than firing a reset.
            IAudiogram backgroundAudiogramForSide = GetBackgroundAudiogramForSide(side);

            // The comparison uses bone conduction thresholds when the UI shows them, and air
            // conduction thresholds otherwise. The uncomfortable levels must also match.
            AudiogramSpectrum mainCurveThresholds      = ProFit.Resources.GlobalResources.UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.ShowBoneConductionThresholds) ? backgroundAudiogramForSide.BoneConductionThresholds : backgroundAudiogramForSide.AirConductionThresholds;
            AudiogramSpectrum mainCurveUncomfortableLeves = backgroundAudiogramForSide.UncomfortableLevel;
            AudiogramSpectrum inSituThresholds = ProFit.Resources.GlobalResources.UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.ShowBoneConductionThresholds) ? PrimaryInSituAudiogram.AudiogramForSide(side).BoneConductionThresholds : PrimaryInSituAudiogram.AudiogramForSide(side).AirConductionThresholds;
            AudiogramSpectrum inSituUncomfortableLevels = PrimaryInSituAudiogram.AudiogramForSide(side).UncomfortableLevel;

            if (CommonFittingDataFunctions.CheckCurveEquality(mainCurveThresholds, inSituThresholds) && CommonFittingDataFunctions.CheckCurveEquality(mainCurveUncomfortableLeves, inSituUncomfortableLevels))
            {
                mode = AudiogramMode.Regular;
            }

            // isExternalChange is false here, so the in-situ manager is told that this change came
            // from inside the fitting logic and not from the in-situ screen.
            SetMainAudiogram(PrimaryInSituAudiogram.AudiogramForSide(side), side, mode, false);
            return mode;
        }

        /// <summary>
        /// Gets the background audiogram for a given side, if not null. It is always the user entered / manual regular version despite in situ use.  We use this, among other things, to set a primary in situ of Regular on Proface 
        /// when setting the target and deciding to reset to in situ rather than set initial in situ...
        /// (As viewed from the live lens perspective, so only returns the converted up or down audiogram if the data was converted at time of save and you took the action to save.)
        /// </summary>
        public IAudiogram GetBackgroundAudiogramForSide(Side side)
        {
            IAudiogram backgroundAudiogram = BackgroundAudiograms[side];
            // On first use the background is a copy of the audiogram in effect, which is cached
            // for later calls. If there is no audiogram in effect, null is cached and the copy is
            // tried again on the next call.
            if (backgroundAudiogram == null)
            {
                IAudiogram main = AudiogramForSide(side);
                if (main != null)
                {
                    backgroundAudiogram = new Audiogram(main);
                }

                BackgroundAudiograms[side] = backgroundAudiogram;
            }

            // Estimated points are stripped from the returned copy only. The cached background
            // keeps them.
            backgroundAudiogram = backgroundAudiogram?.RemoveEstimatedPoints();
            return backgroundAudiogram;
        }

        /// <summary>
        /// This called by the in situ audiogram change handler that handles either "regular" changes as well as initial or reset
        /// in situ actions. It does not need to call the in situ manager since those actions are called first and then call this.
        /// </summary>
        [WeakEvent("_BackgroundInSituAudiogramChanged")]
        public event EventHandler BackgroundInSituAudiogramChanged
        {
            add => WeakMulticastDelegate<EventHandler>.Add(ref _BackgroundInSituAudiogramChanged, value);
            remove => WeakMulticastDelegate<EventHandler>.Remove(ref _BackgroundInSituAudiogramChanged, value);
        }

        /// <summary>
        /// Called by binaural in situ audiogram manager to tell us our main audiogram has changed.
        /// </summary>
        private void OnBackgroundInSituAudiogramChanged()
        {
            _BackgroundInSituAudiogramChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This is used by Initial in situ, as that action does NOT call SetMainAudiogram, but is handled monaurally by setting
        /// it's own primary to the main curve and then calls SetBackgroundInSituAudiogram. This was done to facilite its own
        /// nuances that were in place.
        /// </summary>
        public void SetBackgroundInSituAudiogram(Side side, IAudiogram audiogram)
        {
            // A copy is stored, so later changes to the caller's audiogram do not affect the
            // background.
            BackgroundAudiograms[side] = new Audiogram(audiogram);
            OnBackgroundInSituAudiogramChanged();
        }

        public bool GetIsAudiogramInSitu(Side side)
        {
            if (GetMainAudiogramMode(side) == AudiogramMode.InSitu)
            {
                return true;
            }

            return false;
        }

        /// <summary >
        /// Note - this CANNOT be public.  Use SetMainAudiogram which has many nuances
        /// that you would otherwise have to reinvent :
        ///      Updating the main and background in situ audiograms and other stuff must also occur
        ///      or things start to get confusing...
        /// </summary>
        private void OnAudiogramChanged()
        {
            _AudiogramChanged?.Invoke(this, EventArgs.Empty);
        }

        [WeakEvent("_AudiogramChanged")]
        public event EventHandler AudiogramChanged
        {
            add => WeakMulticastDelegate<EventHandler>.Add(ref _AudiogramChanged, value);
            remove => WeakMulticastDelegate<EventHandler>.Remove(ref _AudiogramChanged, value);
        }
        #endregion

        #region Tracking
        /// <summary>
        /// Start a new fitting session.
        /// </summary>
        /// <param name="fittingSessionType">The type of the fitting session.</param>
        /// <param name="fittingId">The id of the fitting session.</param>
        public void TrackFittingSessionStart(FittingSessionType fittingSessionType, Guid fittingId)
        {
            // Starting a session twice is ignored. Only the first start records data, and a
            // repeated start does not reset the FBC alert tracker.
            if (_fittingSessionTrackingStarted)
            {
                return;
            }

            _fittingSessionTrackingStarted = true;

            TrackData.TrackFittingData(GetFittingData(fittingSessionType, fittingId, true));

            TrackPatientHash();

            // Device-level start data is recorded only for fresh, non-simulated sessions.
            // Retrieved or simulated sessions record only the fitting data and the patient hash.
            if (!fittingSessionType.IsRetrieved() && !fittingSessionType.IsOrWasSimulation())
            {
                TrackFrequencyTranslationEligible();
                TrackFBCStatus();
                AutoFitManager.TrackInitialData();

                TrackTargetData(SupportedSide, "Target Curves Start");
                // The feedback alert tracker exists only for fresh sessions. In other sessions
                // TrackFeedbackAlert does nothing because the tracker is null.
                _fbcFeedbackAlertDataTracker = new FBCFeedbackAlertDataTracker();
            }
        }

        /// <summary>
        /// Stop a fitting session.
        /// </summary>
        /// <param name="fittingSessionType">The type of the fitting session.</param>
        /// <param name="fittingId">The id of the fitting session.</param>
        /// <param name="sessionNotes">The end of session notes to add to the tracking object.</param>
        public void TrackFittingSessionEnd(FittingSessionType fittingSessionType, Guid fittingId, string sessionNotes)
        {
            // An end without a matching start is ignored. After an end, a new start is allowed
            // again.
            if (!_fittingSessionTrackingStarted)
            {
                return;
            }

            // The end-of-session target, tinnitus and REM data mirror the start condition, so both
            // snapshots exist only for the same kind of session.
            if (!fittingSessionType.IsRetrieved() && !fittingSessionType.IsOrWasSimulation())
            {
                TrackTargetData(SupportedSide, "Target Curves End");
                TrackTinnitusSessionEndData();
                TrackAutoRealEarMeasurementSessionEndData();
            }

            TrackData.TrackFittingData(GetFittingData(fittingSessionType, fittingId, false, sessionNotes));

            _fittingSessionTrackingStarted = false;
            _fbcFeedbackAlertDataTracker   = null;
        }
        
        /// <summary>
        /// Identify whether there was an FBC alert in the session.
        /// </summary>
        /// <param name="haveFeedback">Signifies whether we were/are in feedback or not.</param>
        public void TrackFeedbackAlert(bool haveFeedback)
        {
            _fbcFeedbackAlertDataTracker?.Track(haveFeedback);
        }

        private void TrackTargetData(FittingSide side, string featureKey)
        {
            IPair<List<TargetsData>> targetsData = new Pair<List<TargetsData>>(new List<TargetsData>(), new List<TargetsData>());

            foreach (IFittingInstrument fi in _fittingInstruments.ViewFrom(side))
            {
                // Because we are enumerating a number of collections, we must not allow events to fire as they can come in as the result of firmware events we are not prepared for and this leaves the collections mutated.
                fi.SuppressPendingChangeAssertions = true;
                BuildTargetData(targetsData[fi.Side], fi);
                fi.SuppressPendingChangeAssertions = false;
            }

            TrackData.TrackTargets(targetsData.Left, targetsData.Right, featureKey);
        }

        private static void BuildTargetData(List<TargetsData> dataTrackingTargetData, IFittingInstrument fi)
        {
            foreach (int preset in fi.VirtualHearingAid.PresetConfiguration.FittingPresets)
            {
                if (fi.VirtualHearingAid.IsPresetEnabled(preset))
                {
                    ITarget target = fi.GetTarget(preset);
                    if (target != null)
                    {
                        TargetsData targetData = new TargetsData
                                                 {
                                                     MemoryIndex = preset,
                                                     SoftCurve   = target[InputLevelCategory.Soft].GetOutputSpectrum().ToSortedList(),
                                                     MidCurve    = target[InputLevelCategory.Mid].GetOutputSpectrum().ToSortedList(),
                                                     LoudCurve   = target[InputLevelCategory.Loud].GetOutputSpectrum().ToSortedList(),
                                                     MaxCurve    = target[InputLevelCategory.Max].GetOutputSpectrum().ToSortedList(),
                                                 };
                        dataTrackingTargetData.Add(targetData);
                    }
                }
            }
        }

        public void TrackFBCStatus()
        {
            var entry = new Dictionary<string, string> {{"FBC Parameters - InitializedSide", SupportedSide.ToString()}};

            Instruments.ViewFrom(SupportedSide).Convert(i => i.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>())
                                               .ForEachSide((f, s) => entry.Add(s == Side.Left ? "FBC - Initialized State Left Before" : "FBC - Initialized State Right Before", f.FeedbackCancellerInitializationState.ToString()));

            TrackData.TrackGenericDictionary("Feedback Canceller Initialized State", entry);
        }

        private void TrackPatientHash()
        {
            // In standalone mode there is no current client, so no patient hash is recorded.
            if (OfficeSystemRoot.Instance.OfficeSystemName != OfficeSystemName.Standalone)
            {
                var firstName = OfficeSystemRoot.Instance.CurrentClient.FirstName;
                var lastName  = OfficeSystemRoot.Instance.CurrentClient.LastName;
                var birthDate = OfficeSystemRoot.Instance.CurrentClient.BirthDate.ToShortDateString();

                TrackData.TrackPatientHash(firstName, lastName, birthDate);
            }
        }

        private void TrackFrequencyTranslationEligible()
        {
            var leftFrequencyTranslationService  = Instruments.Left.VirtualHearingAid?.GetComponent<IFrequencyTranslationModelingService>();
            var rightFrequencyTranslationService = Instruments.Right.VirtualHearingAid?.GetComponent<IFrequencyTranslationModelingService>();

            FrequencyTranslationAudiogramCandidacy leftFrequencyTranslationAudiogramCandidacy  = 
                leftFrequencyTranslationService?.GetThePairedFrequencyTranslationCandidacy(Instruments.Left.CurrentPresetIndex) ??
                FrequencyTranslationAudiogramCandidacy.None;
            FrequencyTranslationAudiogramCandidacy rightFrequencyTranslationAudiogramCandidacy =
                rightFrequencyTranslationService?.GetThePairedFrequencyTranslationCandidacy(Instruments.Right.CurrentPresetIndex) ??
                FrequencyTranslationAudiogramCandidacy.None;
            
            // Normal candidacy on either side takes priority over borderline. A side with no
            // frequency translation service counts as None, which ends up as "Not Eligible".
            if (leftFrequencyTranslationAudiogramCandidacy == FrequencyTranslationAudiogramCandidacy.NormalCandidate ||
                rightFrequencyTranslationAudiogramCandidacy == FrequencyTranslationAudiogramCandidacy.NormalCandidate)
            {
                TrackData.TrackFrequencyTranslationEligible("Normal Candidate");
            }
            else if (leftFrequencyTranslationAudiogramCandidacy == FrequencyTranslationAudiogramCandidacy.BorderlineCandidate ||
                     rightFrequencyTranslationAudiogramCandidacy == FrequencyTranslationAudiogramCandidacy.BorderlineCandidate)
            {
                TrackData.TrackFrequencyTranslationEligible("Borderline Candidate");
            }
            else
            {
                TrackData.TrackFrequencyTranslationEligible("Not Eligible");
            }
        }

        private FittingData GetFittingData(FittingSessionType fittingSessionType, Guid fittingId, bool startFitting = false, string sessionNotes = null)
        {
            FittingData fittingData = new FittingData(startFitting);
            fittingData.FittingSessionType = fittingSessionType;
            
            // Sides without a virtual hearing aid become null, yet they are still enumerated
            // below. The member accesses in the loop assume that every instrument has a virtual
            // hearing aid.
            var activeInstruments = _fittingInstruments.Convert(fi => fi.VirtualHearingAid == null ? null :  fi);

            foreach (IFittingInstrument fi in activeInstruments)
            {
                if (!fittingSessionType.IsRetrieved() && !fittingSessionType.IsOrWasSimulation())
                {
                    HearingAidData hearingAidData = fi.Side == Side.Right ? fittingData.RightHearingAidData : fittingData.LeftHearingAidData;
                    hearingAidData.HearingAidSerialization = GetHearingAidString(fi.MarketedHearingAidController);

                    if (startFitting)
                    {
                        // The data log is serialized only at session start. The end record carries
                        // only the other hearing aid data.
                        hearingAidData.DataLog = GetDataLogString(fi.MarketedHearingAidController.HearingAidController);
                    }

                    hearingAidData.SerialNumber                       = fi.SerialNumber;
                    hearingAidData.ProductProfile                     = fi.VirtualHearingAid.HearingAidConfiguration.ProductProfile;
                    hearingAidData.Tier                               = (string)fi.VirtualHearingAid.HearingAidConfiguration.Tier;
                    hearingAidData.PairedAccessories                  = GetDataTrackingAccessoriesString(fi);
                    hearingAidData.FirmwareVersion                    = fi.FirmwareVersion?.ToString();
                }

                if (CommServices.CommunicationsManager.ProgrammerModel?.ProgrammerInformation.ProgrammerType == ProgrammerType.ZenvaTec)
                {
                    TelririaDataTracking.TrackTelririaFittingSession(fi, startFitting);
                }
            }

            if (activeInstruments.Any())
            {
                fittingData.PediatricGroup          = GetPediatricGroup(activeInstruments.First().VirtualHearingAid);
                // Live wins if either side is live. Otherwise the first instrument's source is
                // reported.
                fittingData.FittingInstrumentSource = activeInstruments.Any(i => i.Source == FittingInstrumentSource.Live) ? FittingInstrumentSource.Live.ToString() : activeInstruments.First().Source.ToString();                
            }

            fittingData.SessionProgrammer          = CommServices.CommunicationsManager.ProgrammerModel?.ProgrammerInformation.DisplayName;
            fittingData.SessionProgrammerInEnglish = CommServices.CommunicationsManager.ProgrammerModel?.ProgrammerInformation.InvariantName;
            fittingData.ID                         = fittingId;
            // When there is no programmer model, or the programmer is not a physical one, "N/A" is
            // recorded.
            fittingData.ProgrammerFirmware         = (CommServices.CommunicationsManager.ProgrammerModel?.ProgrammerInformation as PhysicalProgrammerInformation)?.FirmwareVersion ?? "N/A";

            // Session notes are left out for any session that is or was a simulation, including
            // one that was retrieved.
            if (!fittingSessionType.IsOrWasSimulation())
            {
                fittingData.SessionNotes = sessionNotes;
            }

            return fittingData;
        }

        private string GetPediatricGroup(IVirtualHearingAid virtualHearingAid)
        {
            return virtualHearingAid.GetComponent<IPatientInformationFeature>().PatientAgeGroup.ToString();
        }

        private static string GetDataLogString(IHearingAidController hearingAidController)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                hearingAidController.GetComponent<IDataLogService>()?.Serialize(stream, XmlSerializationStrategy.Common);
                return stream.Utf8ToString();
            }
        }

        /// <summary>
        /// Generate the hearing aid string.
        /// </summary>
        private static string GetHearingAidString(IMarketedHearingAidController marketedHearingAidController)
        {
            return new FittingSessionSerializer(XmlSerializationStrategy.Common, null).SerializeToString(marketedHearingAidController);
        }

        private static string GetDataTrackingAccessoriesString(IFittingInstrument fi)
        {
            List<string> streamers = new List<string>();

            IAccessoriesFeature accessoriesFeature = fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>();

            // We want to check BLE only, as what we are supplying is streaming and remote, and this isn't it.
            IBleAccessoriesSubFeature bleAccessories = accessoriesFeature?.BleAccessories;

            if (bleAccessories != null)
            {
                int accessoryCount      = accessoriesFeature.BleAccessories.AccessorySlotCount;
                int remoteAccessorySlot = accessoriesFeature.BleAccessories.RemoteSlotCount;

                for (int index = 0; index < accessoryCount; index++)
                {
                    StreamingAccessory streamingAccessory = accessoriesFeature.BleAccessories.GetPairedAccessoryForSlot(index);
                    // Slots holding None or Empty are skipped, so the string lists only the
                    // accessories that are actually paired. For example, streamer slots holding A,
                    // Empty and B give "A,B".
                    if (!streamingAccessory.Equals(StreamingAccessory.None) && !streamingAccessory.Equals(StreamingAccessory.Empty))
                    {
                        streamers.Add(streamingAccessory.ToString());
                    }
                }

                for (int index = 0; index < remoteAccessorySlot; index++)
                {
                    BluetoothRemoteAccessory remoteAccessory = accessoriesFeature.BleAccessories.GetPairedRemoteForSlot(index);
                    if (!remoteAccessory.Equals(BluetoothRemoteAccessory.Invisible) && !remoteAccessory.Equals(BluetoothRemoteAccessory.None))
                    {
                        streamers.Add(remoteAccessory.ToString());
                    }
                }
            }

            ILEAudioDeviceService leDevice = fi.MarketedHearingAidController?.HearingAidController?.GetComponent<ILEAudioDeviceService>();

            if (leDevice != null)
            {
                foreach (IBondedDevice bondedDevice in leDevice.BondedDevices)
                {
                    if (bondedDevice.DeviceCategory != BondedDeviceCategory.Empty)
                    {
                        streamers.Add(bondedDevice.DeviceCategory.ToString());
                    }
                }
                
                foreach (IBroadcastDevice broadcastDevice in leDevice.BroadcastDevices)
                {
                    if (broadcastDevice.DeviceIdentifier != BroadcastDeviceIdentifier.Empty)
                    {
                        streamers.Add(broadcastDevice.DeviceIdentifier.ToString());
                    }
                }
            }

            // When nothing is paired, the result is an empty string.
            return string.Join(",", streamers);
        }

        public void Dispose()
        {
            // Clear the event subscriptions
            foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                Instruments[side].ReceiverChangeSideManager.DeviceReceiverChangeCompleted -= ReceiverChangeSideManager_DeviceReceiverChangeCompleted;
                BackgroundAudiograms[side] = null;
            }

            RemoveBackgroundAudiograms();

            AudiogramComposer = null;

            InstrumentHALockCodeWatch?.Dispose();

            // The completion handler is removed before the transaction manager is disposed. A
            // completion raised during disposal then cannot fire the flush.
            _binauralEventTransactionManager.TransactionComplete -= BinauralEventTransactionManager_TransactionComplete;
            _binauralEventTransactionManager?.Dispose();
            // The data-changed handlers are removed before the instruments are disposed, so
            // changes raised during their disposal are not collected.
            Instruments.Right.FittingDataChanged -= FittingInstrument_FittingDataChanged;
            Instruments.Left.FittingDataChanged -= FittingInstrument_FittingDataChanged;
            Instruments.Left?.Dispose();
            Instruments.Right?.Dispose();
            _instrumentAlertWatch?.Dispose();
            _selfDiagnosisManager?.Dispose();
            _inSituAudiogramManager?.Dispose();
            _realTimeCaptureManager?.Dispose();
            _realTimeManager?.Dispose();
            _voiceIndicatorsDownloadManager?.Dispose();
            GenerateToneSequenceManager?.Dispose();
            _activeFeedbackInterceptManager?.Dispose();
            UserControlDemoManager.UnbindFromInstruments();
            AudioStreamingDemoManager.UnbindFromInstruments();
            AdjustmentEngine.Dispose();
            FBCInitializationManager.Dispose();
            AutoFitManager.Dispose();
            BinauralReceiverChangeManager.Dispose();
            FirmwareUpdateManager.Dispose();
            SwapFitManager.Dispose();
            _targetPrefs.TargetInputStimulusChanged -= TargetPrefs_TargetInputStimulusChanged;
        }

        private void RemoveBackgroundAudiograms()
        {
            foreach (FittingSide side in _supportedSide.GetSingleSideIterator())
            {
                BackgroundAudiograms[side] = null;
            }
        }

        private void TrackTinnitusSessionEndData()
        {
            // Both sides are always tracked here, whatever the supported side is. Each side uses
            // its own feature key.
            TrackImprovedTinnitusData(_fittingInstruments.Left, "Left Tinnitus Target Match - Final Adjusted Band Levels (in 2cc Coupler dB SPL)");
            TrackImprovedTinnitusData(_fittingInstruments.Right, "Right Tinnitus Target Match - Final Adjusted Band Levels (in 2cc Coupler dB SPL)");
        }

        /// <summary>
        /// Tracks improved tinnitus data on a given side (left or right)
        /// </summary>
        /// <param name="fittingInstrument">The fitting instrument that holds the data to track</param>
        /// <param name="sideFeatureString">Feature string with which to track data (should be feature-specific)</param>
        private static void TrackImprovedTinnitusData(IFittingInstrument fittingInstrument, string sideFeatureString)
        {
            // Tinnitus levels are recorded for every product preset, but only on devices that
            // support the audiogram-shaped stimulus.
            if (fittingInstrument.TinnitusManager.IsAudiogramShapedStimulusSupported)
            {
                // Get the data from all presets
                foreach (int index in fittingInstrument.VirtualHearingAid.PresetConfiguration.ProductPresets)
                {
                    TrackData.TrackCurrentTinnitusLevels(sideFeatureString, fittingInstrument.TinnitusManager.GetTinnitusBandLevelsForDataTracking(index), index);
                }
            }
        }

        /// <summary>
        /// Tracks Auto RealEar measurement data at session end.
        /// </summary>
        /// <remarks>
        /// This is slightly different than the other structures of the Auto RealEar data tracking implementation, and so it was
        /// better not to add complexity to other areas of the app. It could be done either way, but I wanted to make it easier
        /// to visualize the implementation without diving into many different places.
        /// </remarks>
        private void TrackAutoRealEarMeasurementSessionEndData()
        {
            Pair<AutoRealEarMeasurementData?> autoRealEarMeasurementData = new Pair<AutoRealEarMeasurementData?>();

            // Auto REM data is gathered from both instruments, whatever the supported side is.
            foreach (IFittingInstrument fittingInstrument in _fittingInstruments)
            {
                AutoRealEarMeasurementDataManager autoRealEarMeasurementDataManager = fittingInstrument.AutoRealEarMeasurementDataManager;

                autoRealEarMeasurementData[fittingInstrument.Side] = autoRealEarMeasurementDataManager.GetAutoRealEarMeasurementDataForDataTracking();
            }

            TrackData.TrackAutoRealEarMeasurementData(autoRealEarMeasurementData.Left, autoRealEarMeasurementData.Right);
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Currently this method is used solely to generate the DTS string for the cros exclusion rule, and as such, will grab the decvice
        /// series (Such as "Muse G") With no possibility for the Tier name, trim that from the string.
        /// </summary>
        /// <param name="mhaConfig">The marketed hearing aid configuration.</param>
        /// <returns>The string to return.</returns>
        public static string GetTierAgnosticProductLineNameForCrosTransmitter(IMarketedHearingAidConfiguration mhaConfig)
        {
            return NGTranslationUtils.GetMarketedProductSeries(mhaConfig);
        }
        #endregion

        #region AutoCenter handling

        /// <summary>
        /// A method that will calculate an a11y autocenter based upon the provided set of targets.
        /// </summary>
        /// <typeparam name="T">IModelSpectrums compliant class.</typeparam>
        /// <param name="getModelInput">to get model input</param>
        /// <returns>best suitable auto-center for current settings</returns>
        public AutoCenterStrategyBase CalculateAutoCenter<T>(Func<MecoModelInputSource> getModelInput)
            where T : IModelSpectrums
        {
            IFittingInstrument left = Instruments.Left;
            IFittingInstrument right = Instruments.Right;
            // getModelInput is called once for each side, so each side gets its own model input.
            return _autoCenterStrategyHandler.CalculateAutoCenter<T>(left, right, left.Target, right.Target, left.GetModelCurves<T>(getModelInput(), false), right.GetModelCurves<T>(getModelInput(), false));
        }

        /// <summary>
        /// A method that will calculate an a11y autocenter based upon the provided set of targets.
        /// </summary>
        /// <typeparam name="T">IModelSpectrums compliant class.</typeparam>
        /// <param name="leftSoftTarget">Left soft target.</param>
        /// <param name="leftLoudTarget">Left loud target.</param>
        /// <param name="rightSoftTarget">Right soft target.</param>
        /// <param name="rightLoudTarget">Right loud target.</param>
        /// <param name="leftCurves">Left Model curves.</param>
        /// <param name="rightCurves">Right model curves.</param>
        /// <returns>best suitable auto-center for current settings</returns>
        public AutoCenterStrategyBase CalculateAutoCenter<T>(Spectrum leftSoftTarget, Spectrum leftLoudTarget, Spectrum rightSoftTarget, Spectrum rightLoudTarget, T leftCurves, T rightCurves)
            where T : IModelSpectrums
        {
            return _autoCenterStrategyHandler.CalculateAutoCenter(leftSoftTarget, leftLoudTarget, rightSoftTarget, rightLoudTarget, leftCurves, rightCurves);
        }

        #endregion

        #region ChildrenLocks

        public void RestoreInitialInstrumentState(Side side, IVirtualHearingAid originalVHA)
        {
            // The original device's modeled values are serialized and then deserialized into the
            // current virtual hearing aid using its own electro-acoustic model. The state is
            // copied into the existing object, which is not replaced.
            var originalModeledValues = originalVHA.SerializationOrchestrator.Serialize(true);
            // Restore the original state and do not overwrite our vha
            Instruments[side].VirtualHearingAid.SerializationOrchestrator.Deserialize(originalModeledValues.ToModeledValues(Instruments[side].VirtualHearingAid.ElectroAcousticModel));
        }

        #endregion
    }
}
