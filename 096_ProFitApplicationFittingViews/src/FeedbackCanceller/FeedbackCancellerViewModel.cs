/*
 * Drives the feedback canceller screen. It runs the long initialization process through the
 * TalnomexRunner of the FBCInitializationManager on the chosen sides. It keeps the left and right
 * max-stable-gain graphs on a shared y-range and directionality mode. It lists the visible
 * memories with potential feedback and can move their feedback bands below max stable gain. After
 * a successful run it applies acoustic model optimization through a strategy chosen once in the
 * constructor. SetActive and SetInactive attach and detach the screen's event handlers, and
 * Dispose removes the constructor's subscriptions. The FBCInitializationInProgress flag and the
 * _numberOfRefreshesQueued counter suppress graph refreshes while work is pending, and
 * _fbcInitializationSide carries the targeted side from start to completion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.FeedbackCanceller;
using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization;
using ProFit.Application.FittingLogicCore.LongRunningProcessRunner;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.Managers.Tinnitus;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.AdjustmentBinding.AdjustmentFactories;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.FittingViews.FeedbackCanceller.AcousticModelOptimization;
using ProFit.Application.FittingViews.FeedbackCanceller.AcousticModelOptimization.Implementation;
using ProFit.Application.FittingViews.UpperGraphs;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Undo;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFitStringEnums;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using AudiogramChangedEventArgs = PRINOZO.VirtualFitting.Features.PatientInfo.AudiogramChangedEventArgs;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    /// <summary>
    /// With the Shared creation policy, MEF hands every importer the same instance, so the
    /// constructor's subscriptions and the state below are shared by every view that imports this
    /// view model.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class FeedbackCancellerViewModel : SupportedSideAdjustmentFittingViewModel, IDisposable
    {
        private readonly INavigationServices _navigationServices;
        private readonly ICurrentMemoryIndexProvider _currentPresetIndexProvider;
        /// <summary>
        /// A snapshot of the provider's memory index. CurrentPresetIndexChanged updates it, and
        /// DoesPresetHaveFBCSensitivityAdjustment indexes FeaturePresets with it.
        /// </summary>
        private int _currentPresetIndex;
        private readonly IFittingViewModelContext _context;
        private readonly HiddenUserPreferencesFacade _hiddenUserPreferencesFacade;
        private readonly IWinningTranslatedSynonymProvider _wtsp;
        private readonly IBasicLog _logger;
        private readonly IAcousticModelOptimization _acousticModelOptimization;
        /// <summary>
        /// Built once from CurrentSide in the constructor and never reassigned. Later side changes
        /// don't alter which features the initialization-state properties and the completion
        /// success check read.
        /// </summary>
        private readonly IReadOnlyPair<IFeedbackCancellationFeature> _feedbackCancellationFeaturePair;

        public string AutoFitUri { get; } = FittingViewId.AutoFit.EnumToUriString();

        /// <summary>
        /// The order of the steps matters. _autoFitManager must be set before IsAutoFitSupported
        /// and UpdateAutoFitInteractions use it. IsAutoFitSupported must be set before the optimize
        /// flags, because IsOptimizeAcousticModelSupported returns false whenever auto fit is
        /// supported. AmoServiceFactory needs _autoFitManager for its V3 case.
        /// </summary>
        [ImportingConstructor]
        public FeedbackCancellerViewModel(IDisplayServices displayServices, INavigationServices navigationServices, ICurrentMemoryIndexProvider currentPresetIndexProvider, IFittingViewModelContext context, IWasSideOriginallyLiveProvider wasSideOriginallyLiveProvider, IWinningTranslatedSynonymProvider wtsp, AFIViewModel afiViewModel)
            : base(context)
        {
            _navigationServices = navigationServices;
            _currentPresetIndexProvider = currentPresetIndexProvider;
            _currentPresetIndex = _currentPresetIndexProvider.CurrentMemoryIndex;
            _context = context;
            _wtsp = wtsp;
            _hiddenUserPreferencesFacade = new HiddenUserPreferencesFacade();
            _autoFitManager = FittingDataManager.AutoFitManager;
            // True when the auto fit manager reports at least one supported side. Example:
            // FittingSupportedSides Left gives true, and None gives false.
            IsAutoFitSupported = _autoFitManager.FittingSupportedSides != FittingSide.None;

            // Sets the initial auto fit text. It reads LastUpdateTriggerSource from the base's
            // FittingDataManager, which is available here because the base constructor has already
            // run.
            UpdateAutoFitInteractions();
            // This subscription and the trigger-source one below are removed in Dispose, not in
            // SetInactive. They stay active while the screen is hidden.
            _autoFitManager.AutoFitResultCache.SidesUpdated += AutoFitResultCache_SideUpdated;

            FBCInitializationManager.TriggerSourceUpdated += FBCInitializationManager_TriggerSourceUpdated;

            // The initial checkbox state is the stored preference AND'ed with support on that
            // side. Example: the preference is true but the left side has no support (or auto fit
            // is supported), so the left flag starts false while the right can start true.
            _leftOptimizeAcousticModel = _hiddenUserPreferencesFacade.DefaultFeedbackCancellerOptimizeAcousticModel && LeftSupportsOptimizeAcousticModel;
            _rightOptimizeAcousticModel = _hiddenUserPreferencesFacade.DefaultFeedbackCancellerOptimizeAcousticModel && RightSupportsOptimizeAcousticModel;
            // The strategy is chosen once here from the current instruments. Any later change in
            // the instruments' optimization type is not picked up by this instance.
            _acousticModelOptimization = AmoServiceFactory(Instruments, navigationServices);

            // SetActive sets this label again through GetFormattedString, and completion and
            // progress updates overwrite it.
            FeedbackCancellerMainLabel = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.FBC_CalculateXLabel), this.FeatureName);

            MidFrequencyManagementCommand = GetNavigationCommand(commands => commands.NavigateToMidFrequencyManagementSettings);
            UriCommandResolver = navigationServices.UriCommandResolver;

            // Both commands recheck their CanExecute only when FireCanExecuteChanged is called.
            // That call is made on runner status changes, connection changes, side changes and
            // activation.
            RunFeedbackCancellerCommand = new AsyncDelegateCommand(this.RunFeedbackCanceller_Execute, this.RunFeedbackCanceller_CanExecute);
            CancelFeedbackCancellerCommand = new AsyncDelegateCommand(this.CancelFeedbackCanceller_Execute, this.CancelFeedbackCanceller_CanExecute);

            AFIViewModel = afiViewModel;

            _logger = BasicLogManager.GetLogger(this.GetType());

            // Each side's instrument yields its feedback cancellation component, and the pair
            // mirrors the sides seen from CurrentSide.
            _feedbackCancellationFeaturePair = this.Instruments.ViewFrom(CurrentSide)
                .Convert(i => i.VirtualHearingAid.GetComponent<IFeedbackCancellationFeature>());

            // Each state change re-raises the two computed initialization properties, because they
            // have no backing fields that could raise changes themselves.
            foreach (IFeedbackCancellationFeature feature in _feedbackCancellationFeaturePair)
            {
                feature.FeedbackCancellationInitializationStateChanged += Feature_FeedbackCancellationInitializationStateChanged;
            }
        }

        /// <summary>
        /// Chooses the optimization strategy from the optimization type of the first value the
        /// measured-real-ear feature pair yields. The case order matters: None and
        /// VirtualTympanicMembrane return the null strategy even for simulated pairs, because they
        /// match before the guarded simulation case. Example: a simulated pair of type V2 gets the
        /// simulated strategy, while a simulated pair of type None gets the null strategy. An
        /// unlisted type on real instruments throws NotSupportedException, which escapes the
        /// constructor.
        /// </summary>
        private IAcousticModelOptimization AmoServiceFactory(IReadOnlyPair<IFittingInstrument> instruments, INavigationServices navigationServices)
        {
            // Simulation applies only when both conditions hold: the instrument pair is simulated
            // and the manager supports simulated initialization.
            bool needsSimulation = FittingInstrumentUtils.IsInstrumentPairSimulated(instruments) && FBCInitializationManager.IsSimulatedFeedbackCancellerInitializationSupported();

            // The features are read from SupportedInstruments, while the strategies below receive
            // the instruments parameter. A missing VirtualHearingAid yields a null feature for
            // that side.
            var instrumentsMeasuredRealEarFeatures = this.SupportedInstruments.Convert(fi => fi.VirtualHearingAid?.GetComponent<IMeasuredRealEarDataFeature>());
            AcousticModelOptimizationType BaseAcousticModelOptimizationType = instrumentsMeasuredRealEarFeatures.Convert(feature => feature.SupportedAcousticModelOptimizationType).FirstOrDefault();

            IAcousticModelOptimization aom;

            switch (BaseAcousticModelOptimizationType)
            {
                case AcousticModelOptimizationType.None:
                case AcousticModelOptimizationType.VirtualTympanicMembrane:
                    aom = new NullAcousticModelOptimization();
                    break;
                case AcousticModelOptimizationType _ when needsSimulation:
                // Simulated optimization ignores the AcousticModelOptimizationType.
                    aom = new SimulatedAcousticModelOptimization(instruments.First().FittingDataManager.FBCInitializationManager.SimulatedFbcSettings, instruments, navigationServices);
                    break;
                case AcousticModelOptimizationType.AcousticModelOptimizationV2:
                    // Each side's sub-feature is cast with 'as', so a sub-feature of another type
                    // arrives as null for that side.
                    aom = new TalnomexBasedAcousticModelOptimization(instruments, instrumentsMeasuredRealEarFeatures.Convert(m => m.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV2SubFeature), navigationServices.NavigateToAcousticModelUpdated);
                    break;
                case AcousticModelOptimizationType.AcousticModelOptimizationV1:
                    aom = new LegacyVentAcousticModelOptimization(instruments);
                    break;
                case AcousticModelOptimizationType.AcousticModelOptimizationV3:
                    // V3 works through the auto fit manager and each instrument's acoustic model
                    // update manager rather than through the measured-real-ear features.
                    aom = new AutoFitAcousticModelOptimization(_autoFitManager, instruments.Convert(fi => fi.AcousticOptionSideManager.AcousticModelUpdateManager));
                    break;
                default:
                    throw new NotSupportedException($"Unsupported {nameof(AcousticModelOptimizationType)}: {BaseAcousticModelOptimizationType} with Simulated: {needsSimulation}");
            }

            return aom;
        }

        /// <summary>
        /// Only stores the graphs. Their handlers are attached in SetActive, and only for graphs
        /// that are non-null at that time, so the graphs must be set before activation to be kept
        /// in sync.
        /// </summary>
        public void SetMaxStableGainGraphViewModels(MaxStableGainGraphViewModel rightVM, MaxStableGainGraphViewModel leftVM)
        {
            RightMaxStableGainGraph = rightVM;
            LeftMaxStableGainGraph = leftVM;
        }       

        /// <summary>
        /// Passes the left graph as the one that asked for a refresh and the right graph as its
        /// partner.
        /// </summary>
        private void LeftMaxStableGainGraph_NeedsRefresh(object sender, EventArgs e)
        {
            HandleNeedsRefresh(LeftMaxStableGainGraph, RightMaxStableGainGraph);
        }

        private void RightMaxStableGainGraph_NeedsRefresh(object sender, EventArgs e)
        {
            HandleNeedsRefresh(RightMaxStableGainGraph, LeftMaxStableGainGraph);
        }

        /// <summary>
        /// Recalculates both graphs and gives the requesting graph the large y-range when either
        /// graph needs it. Example: the other graph needed the small range before and the large one
        /// after, and the requesting graph needs small. Then needsLargeYRange is true, the
        /// requesting graph refreshes large, and because the other graph's need changed it is
        /// refreshed large too. The graph argument must be non-null. A null partner reads as false
        /// both before and after, so the partner refresh is never reached.
        /// </summary>
        private void HandleNeedsRefresh(MaxStableGainGraphViewModel graph, MaxStableGainGraphViewModel otherSideGraph)
        {
            // This is made more complicated because the FBC screen can show two graphs whose y-ranges 
            // need to stay in sync while allowing for the event-driven nature of max stable gain calcs.
            var otherSideRequiresLargeYAxisRangeBeforeRefresh = otherSideGraph?.NeedsLargeRangeForYAxis ?? false;

            graph.CalculateMaxStableGainBars();
            otherSideGraph?.CalculateMaxStableGainBars();

            bool graphRequiresLargeYAxisRange = graph.NeedsLargeRangeForYAxis;
            bool otherSideRequiresLargeYAxisRangeAfterRefresh = otherSideGraph?.NeedsLargeRangeForYAxis ?? false;

            var needsLargeYRange = graphRequiresLargeYAxisRange || otherSideRequiresLargeYAxisRangeAfterRefresh;

            // The partner is not refreshed here unless its need changed. If it needed large both
            // before and after, its current large range already matches.
            graph.Refresh(needsLargeYRange);

            // If the other graph wants the smaller y range before refresh but now wants the larger, refresh it.
            if (otherSideRequiresLargeYAxisRangeBeforeRefresh != otherSideRequiresLargeYAxisRangeAfterRefresh)
            {
                otherSideGraph.Refresh(needsLargeYRange);
            }
        }

        /// <summary>
        /// Refreshes both graphs in one pass with one shared y-range. It returns at once while a
        /// dispatcher refresh or a feedback reduction is pending, or while initialization runs.
        /// HandleCompletedTalnoMexAsync and the queued dispatcher actions call it again once those
        /// conditions clear. After this method runs, both NeedsRefresh handlers are attached to
        /// every non-null graph, whether or not they were attached before.
        /// </summary>
        private void RefreshMaxStableGainGraphs(bool presetIndexChanging = false)
        {
            if (_numberOfRefreshesQueued > 0 || this.FBCInitializationInProgress)
            {
                return;
            }

            if (RightMaxStableGainGraph != null)
            {
                RightMaxStableGainGraph.NeedsRefresh -= RightMaxStableGainGraph_NeedsRefresh;     //This is to avoid a recursion loop between the graphs.
                // presetIndexChanging only reaches the bar calculation. The y-range decision below
                // doesn't depend on it.
                RightMaxStableGainGraph.CalculateMaxStableGainBars(presetIndexChanging);
            }
            if (LeftMaxStableGainGraph != null)
            {
                LeftMaxStableGainGraph.NeedsRefresh -= LeftMaxStableGainGraph_NeedsRefresh;
                LeftMaxStableGainGraph.CalculateMaxStableGainBars(presetIndexChanging);
            }
            
            // Example: the right graph needs the large range and the left doesn't. Both are then
            // refreshed with true, so their y-axes match.
            bool needsLargeRangeForYAxis = ((RightMaxStableGainGraph != null && RightMaxStableGainGraph.NeedsLargeRangeForYAxis) || (LeftMaxStableGainGraph != null && LeftMaxStableGainGraph.NeedsLargeRangeForYAxis));

            if (RightMaxStableGainGraph != null)
            {
                // The NeedsRefresh handlers are attached again only after Refresh, so events
                // raised during this pass don't reach HandleNeedsRefresh.
                RightMaxStableGainGraph.Refresh(needsLargeRangeForYAxis);
                RightMaxStableGainGraph.NeedsRefresh += RightMaxStableGainGraph_NeedsRefresh;
            }
            if (LeftMaxStableGainGraph != null)
            {
                LeftMaxStableGainGraph.Refresh(needsLargeRangeForYAxis);
                LeftMaxStableGainGraph.NeedsRefresh += LeftMaxStableGainGraph_NeedsRefresh;
            }
        }

        /// <summary>
        /// In binaural fitting, copies a directionality mode change from the right graph to the
        /// left graph. The left handler is detached around the assignment so that the change
        /// doesn't echo back to the right graph. Changes made while the right graph initializes a
        /// preset are not copied.
        /// </summary>
        private void RightMaxStableGainGraph_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MaxStableGainGraphViewModel.MaxStableGainDirectionalityMode) &&
                CurrentSide == FittingSide.Binaural &&
                !RightMaxStableGainGraph.PresetInitializationInProgress)
            {
                LeftMaxStableGainGraph.PropertyChanged -= LeftMaxStableGainGraph_PropertyChanged;
                LeftMaxStableGainGraph.MaxStableGainDirectionalityMode = RightMaxStableGainGraph.MaxStableGainDirectionalityMode;
                LeftMaxStableGainGraph.PropertyChanged += LeftMaxStableGainGraph_PropertyChanged;
            }
        }
        /// <summary>
        /// The mirror of the right handler. It copies the left graph's mode to the right graph,
        /// with the right handler detached so the change doesn't bounce back.
        /// </summary>
        private void LeftMaxStableGainGraph_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
            if (e.PropertyName == nameof(MaxStableGainGraphViewModel.MaxStableGainDirectionalityMode) &&
                CurrentSide == FittingSide.Binaural &&
                !LeftMaxStableGainGraph.PresetInitializationInProgress)
            {
                RightMaxStableGainGraph.PropertyChanged -= RightMaxStableGainGraph_PropertyChanged;
                RightMaxStableGainGraph.MaxStableGainDirectionalityMode = LeftMaxStableGainGraph.MaxStableGainDirectionalityMode;
                RightMaxStableGainGraph.PropertyChanged += RightMaxStableGainGraph_PropertyChanged;
            }
        }

        /// <summary>
        /// AnyFbcInitializationSucceeded and AllFbcInitializationCompleted are computed from the
        /// feature states, so their change notifications must be raised by hand whenever a feature
        /// reports a new state.
        /// </summary>
        private void Feature_FeedbackCancellationInitializationStateChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(AnyFbcInitializationSucceeded));
            OnPropertyChanged(nameof(AllFbcInitializationCompleted));
        }

        /// <summary>
        /// Removes only the subscriptions made in the constructor. SetInactive removes those made
        /// in SetActive.
        /// </summary>
        public void Dispose()
        {
            FBCInitializationManager.TriggerSourceUpdated -= FBCInitializationManager_TriggerSourceUpdated;
            _autoFitManager.AutoFitResultCache.SidesUpdated -= AutoFitResultCache_SideUpdated;

            foreach (IFeedbackCancellationFeature feature in _feedbackCancellationFeaturePair)
            {
                feature.FeedbackCancellationInitializationStateChanged -= Feature_FeedbackCancellationInitializationStateChanged;
            }
        }

        private string _featureName;
        /// <summary>
        /// Translated on first read and cached. The first value is kept for the lifetime of this
        /// instance.
        /// </summary>
        private string FeatureName
        {
            get
            {
                if (_featureName == null)
                {
                    _featureName = UITranslator.GetString(ProFitStringKeys.FBC_Title);
                }
                return _featureName;
            }
        }

        public bool CurrentLeftPresetHasFBCSensitivityAdjustment => DoesPresetHaveFBCSensitivityAdjustment(_context.LeftInstrument);

        public bool CurrentRightPresetHasFBCSensitivityAdjustment => DoesPresetHaveFBCSensitivityAdjustment(_context.RightInstrument);

        /// <summary>
        /// True when the preset at the view model's own _currentPresetIndex has a sensitivity
        /// adjustment.
        /// </summary>
        private bool DoesPresetHaveFBCSensitivityAdjustment(IFittingInstrument fittingInstrument)
        {
            return fittingInstrument.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>()
                .FeaturePresets[this._currentPresetIndex].FeedbackCancellationSensitivity != null;
        }

        public bool DoesLeftInstrumentSupportAdaptiveDirectionality => DoesInstrumentSupportAdaptiveDirectionality(_context.LeftInstrument);

        public bool DoesRightInstrumentSupportAdaptiveDirectionality => DoesInstrumentSupportAdaptiveDirectionality(_context.RightInstrument);

        /// <summary>
        /// Looks only at preset 0's directionality mode and asks whether its ordered positions
        /// include Adaptive. It returns false when the instrument has no VirtualHearingAid or no
        /// directionality feature.
        /// </summary>
        private bool DoesInstrumentSupportAdaptiveDirectionality(IFittingInstrument fittingInstrument)
        {
            bool supportsAdaptive = false;
            var directionality = fittingInstrument.VirtualHearingAid?.GetComponent<IDirectionalityFeature>();
            if (directionality != null)
            {
                supportsAdaptive = directionality.FeaturePresets[0].DirectionalityMode.PositionMap
                    .OrderedPositions.Contains(
                        DirectionalityMode.Adaptive);
            }
            return supportsAdaptive;
        }

        [Import]
        public IMemoryEnvironmentProvider MemoryEnvironmentProvider { get; set; }

        public AFIViewModel AFIViewModel { get; }

        [Import]
        public MemoryBarViewModel MemoryBarViewModel { get; set; }

        public MaxStableGainGraphViewModel RightMaxStableGainGraph { get; private set; }

        public MaxStableGainGraphViewModel LeftMaxStableGainGraph { get; private set; }

        /// <summary>
        /// An ordered list of the memories that could be reduced
        /// </summary>
        private List<PresetWithPotentialFeedback> _presetWithPotentialFeedback = new List<PresetWithPotentialFeedback>();

        /// <summary>
        /// SetPresetsWithPotentialFeedback replaces this list as a whole. ApplyAutoAdjust reads
        /// each item's ReduceFeedback flag, which the popup sets.
        /// </summary>
        public List<PresetWithPotentialFeedback> MemoriesWithPotentialFeedback
        {
            get => this._presetWithPotentialFeedback;
            private set => SetProperty(ref this._presetWithPotentialFeedback, value);
        }

        public bool OptimizeAcousticModelSupported => IsOptimizeAcousticModelSupported(this.SupportedSide);

        public bool LeftSupportsOptimizeAcousticModel => IsOptimizeAcousticModelSupported(FittingSide.Left);

        public bool RightSupportsOptimizeAcousticModel => IsOptimizeAcousticModelSupported(FittingSide.Right);

        /// <summary>
        /// Always false when auto fit is supported. Otherwise true if any instrument seen from the
        /// side supports it. Example: binaural with support on the left only gives true.
        /// </summary>
        private bool IsOptimizeAcousticModelSupported(FittingSide side)
        {
            if (this.IsAutoFitSupported)
            {
                return false;
            }

            return Instruments.ViewFrom(side).Any(DoesInstrumentSupportAmo);
        }

        /// <summary>
        /// All three checks must pass: the VirtualHearingAid exists, the optimization type isn't
        /// None, and the patient age group is Adult.
        /// </summary>
        private static bool DoesInstrumentSupportAmo(IFittingInstrument fi)
        {
            if (fi.VirtualHearingAid == null)
            {
                return false;
            }

            if (fi.VirtualHearingAid.GetComponent<IMeasuredRealEarDataFeature>().SupportedAcousticModelOptimizationType == AcousticModelOptimizationType.None)
            {
                return false;
            }

            var patientInfoFeature = fi.VirtualHearingAid.GetComponent<IPatientInformationFeature>();
            if (patientInfoFeature.PatientAgeGroup != PatientAgeGroup.Adult)
            {
                return false;
            }

            return true;
        }

        private bool _leftOptimizeAcousticModel;

        /// <summary>
        /// Stores the value as the single shared default preference and commits it, but only when
        /// the value actually changes. In binaural fitting the right field is then written
        /// directly. This means the right side is neither persisted nor compared again, and it is
        /// mirrored even when the left value was unchanged.
        /// </summary>
        public bool LeftOptimizeAcousticModel
        {
            get => _leftOptimizeAcousticModel;
            set
            {
                if (SetProperty(ref _leftOptimizeAcousticModel, value))
                {
                    this._hiddenUserPreferencesFacade.DefaultFeedbackCancellerOptimizeAcousticModel = value;
                    UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
                }

                if (CurrentSide == FittingSide.Binaural)
                {
                    _rightOptimizeAcousticModel = value;
                    OnPropertyChanged(nameof(RightOptimizeAcousticModel));
                }
            }
        }

        private bool _rightOptimizeAcousticModel;

        /// <summary>
        /// The mirror of LeftOptimizeAcousticModel. Both sides write the same preference, so
        /// whichever checkbox changed last sets the default for the next construction.
        /// </summary>
        public bool RightOptimizeAcousticModel
        {
            get => _rightOptimizeAcousticModel;
            set
            {
                if (SetProperty(ref _rightOptimizeAcousticModel, value))
                {
                    this._hiddenUserPreferencesFacade.DefaultFeedbackCancellerOptimizeAcousticModel = value;
                    UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
                }

                if (CurrentSide == FittingSide.Binaural)
                {
                    _leftOptimizeAcousticModel = value;
                    OnPropertyChanged(nameof(LeftOptimizeAcousticModel));
                }
            }
        }

        /// <summary>
        /// The union of the sides whose checkbox is on and the sides where auto fit is enabled.
        /// Example: both checkboxes off and auto fit enabled on Left gives Left. The right checkbox
        /// on with auto fit on Left gives Binaural.
        /// </summary>
        public FittingSide OptimizeAcousticModelOnSide
        {
            get
            {
                FittingSide side = FittingSide.None;

                // Include the auto fit side as well
                if (RightOptimizeAcousticModel || _autoFitManager.AutoFitResultCache.AutoFitEnabledSide.IsSideIncluded(PRINOZO.Common.ComponentFramework.Data.Side.Right))
                {
                    side = side.AddSide(FittingSide.Right);
                }

                if (LeftOptimizeAcousticModel || _autoFitManager.AutoFitResultCache.AutoFitEnabledSide.IsSideIncluded(PRINOZO.Common.ComponentFramework.Data.Side.Left))
                {
                    side = side.AddSide(FittingSide.Left);
                }

                return side;
            }
        }

        /// <summary>
        /// Attaches the screen's event handlers; SetInactive detaches the same set. The tracking
        /// record is created before ReduceFeedbackCommand is requeried, because its CanExecute
        /// writes into that record.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            //When a preset is un-hidden through the sidebar menu, the view isn't rebuilt, so this is a manual way to refresh the MaxStableGain which has to refresh anytime a new preset becomes visible.
            MemoryEnvironmentProvider.CurrentMemoryEnvironmentChanged += CurrentPresetEnvironmentChanged;
            _currentPresetIndexProvider.CurrentMemoryIndexChanged += CurrentPresetIndexChanged;

            //When user changes a CROS/BiCROS mode of a preset, the view needs to refresh to ensure the maxstable gain refreshes.
            foreach (IFittingInstrument instrument in this.SupportedInstruments)
            {
                // CROS mode changes on every preset are routed to the same refresh handler as a
                // memory environment change.
                var crosFeature = instrument.VirtualHearingAid.GetComponent<ICrosFeature>();
                if (crosFeature != null)
                {
                    foreach (var crosAdjustment in crosFeature.FeaturePresets.Select(x => x.CrosBiCrosMode))
                    {
                        crosAdjustment.PositionChanged += this.CurrentPresetEnvironmentChanged;
                    }
                }

                instrument.VirtualHearingAid.GetComponent<IPatientInformationFeature>().AudiogramChanged += FeedbackCancellerViewModel_AudiogramChanged;
            }
            // Connection status changes only requery the run and cancel commands.
            BindToSameInstrumentConnectedChanged();

            // Passes true because the visible preset set may have changed since the screen was
            // last shown.
            RefreshMaxStableGainGraphs(true);
            // A new tracking record is started for each activation, and SetInactive submits it.
            _dataTrackingData = new FBCScreenData();
            ReduceFeedbackCommand.FireCanExecuteChanged();

            FeedbackCancellerMainLabel = UITranslator.GetFormattedString(ProFitStringKeys.FBC_CalculateXLabel, this.FeatureName);

            this.RunFeedbackCancellerCommand.FireCanExecuteChanged();
            this.CancelFeedbackCancellerCommand.FireCanExecuteChanged();

            if (RightMaxStableGainGraph != null)
            {
                RightMaxStableGainGraph.PropertyChanged += RightMaxStableGainGraph_PropertyChanged;
                RightMaxStableGainGraph.NeedsRefresh += RightMaxStableGainGraph_NeedsRefresh;
            }

            if (LeftMaxStableGainGraph != null)
            {
                LeftMaxStableGainGraph.PropertyChanged += LeftMaxStableGainGraph_PropertyChanged;
                LeftMaxStableGainGraph.NeedsRefresh += LeftMaxStableGainGraph_NeedsRefresh;
            }
        }

        /// <summary>
        /// Detaches every handler attached in SetActive. The tracking record is sent last, after
        /// all detaching.
        /// </summary>
        protected override void SetInactive()
        {
            base.SetInactive();

            if (RightMaxStableGainGraph != null)
            {
                RightMaxStableGainGraph.PropertyChanged -= RightMaxStableGainGraph_PropertyChanged;
                RightMaxStableGainGraph.NeedsRefresh -= RightMaxStableGainGraph_NeedsRefresh;
            }

            if (LeftMaxStableGainGraph != null)
            {
                LeftMaxStableGainGraph.PropertyChanged -= LeftMaxStableGainGraph_PropertyChanged;
                LeftMaxStableGainGraph.NeedsRefresh -= LeftMaxStableGainGraph_NeedsRefresh;
            }

            MemoryEnvironmentProvider.CurrentMemoryEnvironmentChanged -= CurrentPresetEnvironmentChanged;
            _currentPresetIndexProvider.CurrentMemoryIndexChanged -= CurrentPresetIndexChanged;

            foreach (IFittingInstrument instrument in this.SupportedInstruments)
            {
                var crosFeature = instrument.VirtualHearingAid.GetComponent<ICrosFeature>();
                if (crosFeature != null)
                {
                    foreach (var crosAdjustment in crosFeature.FeaturePresets.Select(x => x.CrosBiCrosMode))
                    {
                        crosAdjustment.PositionChanged -= this.CurrentPresetEnvironmentChanged;
                    }
                }

                instrument.VirtualHearingAid.GetComponent<IPatientInformationFeature>().AudiogramChanged -= FeedbackCancellerViewModel_AudiogramChanged;
            }
            UnbindToSameInstrumentConnectedChanged();

            TrackData.TrackFBCScreen(_dataTrackingData);
        }

        /// <summary>
        /// A side change alters which instruments the graphs, the memory list and the command
        /// checks look at, so all of them are refreshed.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);

            RefreshMaxStableGainGraphs();
            RunFeedbackCancellerCommand.FireCanExecuteChanged();
            CancelFeedbackCancellerCommand.FireCanExecuteChanged();
            ReduceFeedbackCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// When a CROS transmitter side is set, the binaural adjustment view model is built for the
        /// side returned by OtherSide() rather than for SupportedSide.
        /// </summary>
        protected override BinauralOptionAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel<T>(IOptionAdjustmentViewModelFactory<T> viewModelFactory, GetFittingAdjustment<T> getFittingAdjustment)
        {
            if (CrosTransmitterSide != FittingSide.None)
            {
                return CreateBinauralAdjustmentViewModel(viewModelFactory, getFittingAdjustment, CrosTransmitterSide.OtherSide());
            }

            return CreateBinauralAdjustmentViewModel(viewModelFactory, getFittingAdjustment, this.SupportedSide);
        }

        private BinauralOptionAdjustmentCompositeViewModel _feedbackCancellationModeViewModel;

        public BinauralOptionAdjustmentCompositeViewModel FeedbackCancellationModeViewModel
        {
            get => _feedbackCancellationModeViewModel;
            private set => SetProperty(ref _feedbackCancellationModeViewModel, value);
        }

        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();

            // Passes the existing view model so that RefreshAdjustmentViewModel can update or
            // replace it. The result goes through SetProperty, which notifies bindings.
            FeedbackCancellationModeViewModel = RefreshAdjustmentViewModel(FeedbackCancellationModeViewModel, new FeedbackCancellationModeAdjustmentViewModelFactory(), this.GetFeedbackCancellationModeAdjustment);
        }

        private AdjustmentInfo<FeedbackCancellationMode> GetFeedbackCancellationModeAdjustment(IFittingInstrument fi)
        {
            // Uses the instrument's own CurrentPresetIndex, not _currentPresetIndex. The
            // adjustment is null when the instrument has no VirtualHearingAid or no feedback
            // cancellation feature.
            IAdjustment<FeedbackCancellationMode> feedbackCancellationModeAdjustment = fi.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>()?.FeaturePresets[fi.CurrentPresetIndex].FeedbackCancellationMode;

            // The undo text inserts the translated mid frequency management synonym, and the
            // session note is tagged with the instrument's current preset.
            return CreateAdjustmentInfo(feedbackCancellationModeAdjustment,
                        new AdjustmentUndoTextInfo(string.Format(CultureInfo.InvariantCulture,
                                                                UITranslator.GetString(ProFitStringKeys.FBC_FrequencyManagementAdjustmentUndoText),
                                                                _wtsp.GetWinningTranslatedSynonym(Synonyms.MidFrequencyManagement, false))),
                        SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.FeedbackCancellationMode, fi.CurrentPresetIndex));
        }

        public string FeedbackCancellerMainLabel
        {
            get => _feedbackCancellerMainLabel;
            set => SetProperty(ref _feedbackCancellerMainLabel, value);
        }

        private string _feedbackCancellerMainLabel;

        /// <summary>
        /// Rebuilt on every read. The layout is: text 1, a blank line, text 2, a blank line, the
        /// interaction text with text 3, a blank line, text 4, two blank lines, and then the
        /// in-circuit text with text 5.
        /// </summary>
        public string SettingsInformationTooltip
        {
            get
            {
                StringBuilder tooltip = new StringBuilder("");
                tooltip.Append(UITranslator.GetString(ProFitStringKeys.FBC_InteractionTooltipText1) + Environment.NewLine);
                tooltip.Append(Environment.NewLine);
                tooltip.Append(UITranslator.GetString(ProFitStringKeys.FBC_InteractionTooltipText2) + Environment.NewLine);
                tooltip.Append(Environment.NewLine);
                tooltip.Append(UITranslator.GetString(ProFitStringKeys.FBC_InventionalimerInteraction));
                tooltip.Append(" " + UITranslator.GetString(ProFitStringKeys.FBC_InteractionTooltipText3));
                tooltip.Append(Environment.NewLine);
                tooltip.Append(Environment.NewLine);
                tooltip.Append(UITranslator.GetString(ProFitStringKeys.FBC_InteractionTooltipText4) + Environment.NewLine);
                tooltip.Append(Environment.NewLine);
                tooltip.Append(Environment.NewLine);
                tooltip.Append(UITranslator.GetString(ProFitStringKeys.FBC_InventionalimerMustBeInCircuit));
                tooltip.Append(" " + UITranslator.GetString(ProFitStringKeys.FBC_InteractionTooltipText5));
                return tooltip.ToString();
            }
        }

        /// <summary>
        /// Taken from whichever optimization strategy the constructor chose, so the null strategy
        /// supplies its own text.
        /// </summary>
        public string OptimizeAcousticModelInformationTooltip => this._acousticModelOptimization.OptimizeAcousticModelInstructions;

        public ICommand MidFrequencyManagementCommand { get; }

        public IUriCommandResolver UriCommandResolver { get; }

        private bool _showAutoAdjustGainPopup;

        public bool ShowAutoAdjustGainPopup
        {
            get { return _showAutoAdjustGainPopup; }
            set { SetProperty(ref _showAutoAdjustGainPopup, value); }
        }

        private DelegateCommand _closeAutoAdjustGainPopupCommand;
        /// <summary>
        /// Created lazily on first read and reused afterwards.
        /// </summary>
        public DelegateCommand CloseAutoAdjustGainPopupCommand
        {
            get
            {
                return _closeAutoAdjustGainPopupCommand
                    ?? (_closeAutoAdjustGainPopupCommand = new DelegateCommand(CloseAutoAdjustPopup));
            }
        }

        private void CloseAutoAdjustPopup(object a)
        {
            ShowAutoAdjustGainPopup = false;
        }

        private DelegateCommand _applyAutoAdjustGainCommand;
        public DelegateCommand ApplyAutoAdjustGainCommand
        {
            get
            {
                return _applyAutoAdjustGainCommand
                    ?? (_applyAutoAdjustGainCommand = new DelegateCommand(ApplyAutoAdjust));
            }
        }

        /// <summary>
        /// Reduces the memories ticked in the popup. Example: items with Index 0 and 2 ticked and
        /// Index 1 unticked give [0, 2]. The counter is raised during the reduction so that
        /// data-change events can't refresh the graphs part way through. The finally block keeps
        /// the counter balanced if ReduceFeedback throws, in which case the popup stays open and no
        /// refresh runs.
        /// </summary>
        private void ApplyAutoAdjust(object a)
        {
            try
            {
                _numberOfRefreshesQueued++;
                var memoryIndicies = MemoriesWithPotentialFeedback.Where(mem => mem.ReduceFeedback).Select(mem => mem.Index).ToList();
                ReduceFeedback(memoryIndicies);
            }
            finally
            {
                _numberOfRefreshesQueued--;
            }
            ShowAutoAdjustGainPopup = false;
            // A single refresh runs after the counter returns to its previous value, because
            // RefreshMaxStableGainGraphs returns early while it is positive.
            RefreshMaxStableGainGraphs();
            this.ReduceFeedbackCommand.FireCanExecuteChanged();
        }

        private DelegateCommand _reduceFeedbackCommand;

        public DelegateCommand ReduceFeedbackCommand
        {
            get
            {
                return _reduceFeedbackCommand ??
                    (_reduceFeedbackCommand = new DelegateCommand(ReduceFeedbackCommand_Execute, ReduceFeedbackCommand_CanExecute));
            }
        }

        /// <summary>
        /// With exactly one memory with potential feedback, it is reduced at once. With none or
        /// several, the popup opens so the user can choose.
        /// </summary>
        private void ReduceFeedbackCommand_Execute(object obj)
        {
            _dataTrackingData.AutoGainButtonClicked = true;

            if (MemoriesWithPotentialFeedback.Count == 1)
            {
                try
                {
                    _numberOfRefreshesQueued++;
                    ReduceFeedback(new[] { MemoriesWithPotentialFeedback[0].Index });
                }
                finally
                {
                    _numberOfRefreshesQueued--;
                }
                RefreshMaxStableGainGraphs();
                this.ReduceFeedbackCommand.FireCanExecuteChanged();
            }
            else
            {
                ShowAutoAdjustGainPopup = true;
            }
        }

        /// <summary>
        /// Has side effects: it rebuilds the memory list and tooltip, sets HasPotentialFeedback,
        /// and can latch the tracking flag. Each requery therefore recomputes the list. It is
        /// enabled only when at least one side initialized successfully and at least one memory has
        /// potential feedback.
        /// </summary>
        private bool ReduceFeedbackCommand_CanExecute(object obj)
        {
            SetPresetsWithPotentialFeedback();
            var canExecute = AnyFbcInitializationSucceeded && MemoriesWithPotentialFeedback.Count > 0;

            // A latch: once the button has been enabled, the record keeps true for the rest of
            // this activation.
            if (!this._dataTrackingData.AutoGainButtonEnabled)
            {
                this._dataTrackingData.AutoGainButtonEnabled = canExecute;
            }

            this.HasPotentialFeedback = canExecute;

            return canExecute;
        }

        private bool _hasPotentialFeedback;

        public bool HasPotentialFeedback
        {
            get => this._hasPotentialFeedback;
            set => SetProperty(ref this._hasPotentialFeedback, value);
        }

        /// <summary>
        /// One undo transaction wraps every preset and side, so a single undo reverts the whole
        /// reduction. The transaction is ended in finally even when a call throws. Example: presets
        /// [0, 2] in binaural fitting make four calls, two per side.
        /// </summary>
        private void ReduceFeedback(IEnumerable<int> presetIndices)
        {
            GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(UITranslator.GetString(ProFitStringKeys.FBC_MaximumGainUndoText));
            try
            {
                foreach (int presetIndex in presetIndices)
                {
                    foreach (PRINOZO.Common.ComponentFramework.Data.Side side in this.CurrentSide.GetDormerex2SingleSideIterator())
                    {
                        var instrument = this.GetInstrument(side);
                        instrument.MaxStableGainDataProvider.MoveFeedbackBandsBelowMaxStableGainForPreset(presetIndex);
                    }
                }
            }
            finally
            {
                GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd();
            }
        }

        /// <summary>
        /// True if at least one side reached Initialized. For example, Left Initialized and Right
        /// NotInitialized gives true.
        /// </summary>
        public bool AnyFbcInitializationSucceeded => _feedbackCancellationFeaturePair.Any(feature => feature.FeedbackCancellerInitializationState == FeedbackCancellerInitializationState.Initialized);

        /// <summary>
        /// True once no side is NotInitialized, so states other than Initialized also count as
        /// completed.
        /// </summary>
        public bool AllFbcInitializationCompleted => _feedbackCancellationFeaturePair.All(feature => feature.FeedbackCancellerInitializationState != FeedbackCancellerInitializationState.NotInitialized);

        /// <summary>
        /// While initialization runs, the previous list and tooltip are kept unchanged.
        /// </summary>
        private void SetPresetsWithPotentialFeedback()
        {
            if (FBCInitializationInProgress)
            {
                return;
            }

            MemoriesWithPotentialFeedback = GetMemoriesWithPotentialFeedback();
            if (MemoriesWithPotentialFeedback.Count == 0)
            {
                FeedbackReductionTooltip = string.Empty;
            }
            else
            {
                FeedbackReductionTooltip = UITranslator.GetString(ProFitStringKeys.FBC_CalculateXTooltip);
            }
        }

        /// <summary>
        /// Collects the memories from each single side of CurrentSide and sorts them by Index.
        /// Example: left feedback in memories 0 and 2 and right feedback in 2 give [{0, Left}, {2,
        /// Binaural}].
        /// </summary>
        private List<PresetWithPotentialFeedback> GetMemoriesWithPotentialFeedback()
        {
            List<PresetWithPotentialFeedback> memoriesWithPotentialFeedback = new List<PresetWithPotentialFeedback>();

            foreach (PRINOZO.Common.ComponentFramework.Data.Side side in this.CurrentSide.GetDormerex2SingleSideIterator())
            {
                AddMemoriesWithPotentialFeedbackForSide(this.GetInstrument(side), memoriesWithPotentialFeedback);
            }

            return memoriesWithPotentialFeedback.OrderBy(s => s.Index).ToList();
        }

        /// <summary>
        /// Looks only at presets visible on the instrument. The display name is the translated
        /// memory word plus the one-based number, so n = 0 gives the word followed by 1.
        /// </summary>
        private void AddMemoriesWithPotentialFeedbackForSide(IFittingInstrument fi, IList<PresetWithPotentialFeedback> memoriesWithPotentialFeedback)
        {
            if (fi.VirtualHearingAid == null)
            {
                return;
            }

            var virtualHearingAid = fi.VirtualHearingAid;
            var maxStableGainDataProvider = fi.MaxStableGainDataProvider;
            string memoryString = UITranslator.GetString(ProFitStringKeys.MemoryBarVM_Memory);
            var visibleIndices = PresetUtils.GetVisiblePresetIndicesForInstrument(virtualHearingAid);

            foreach (var n in visibleIndices)
            {
                string name = memoryString + " " + (n + 1).ToString(CultureInfo.InvariantCulture);

                if (maxStableGainDataProvider.DoesFeedbackExistForPreset(n))
                {
                    AddSidedMemoryIndexWithPotentialFeedback(n, name, fi.Side, memoriesWithPotentialFeedback);
                }
            }
        }

        /// <summary>
        /// Merges entries with the same index. If a memory is already listed from the other side,
        /// its side becomes Binaural instead of adding a duplicate entry.
        /// </summary>
        private void AddSidedMemoryIndexWithPotentialFeedback(int memoryIndex, string name, PRINOZO.Common.ComponentFramework.Data.Side side, IList<PresetWithPotentialFeedback> memoriesWithPotentialFeedback)
        {
            PresetWithPotentialFeedback existingSPWPF = memoriesWithPotentialFeedback.FirstOrDefault(item => item.Index == memoryIndex);

            if (existingSPWPF != null)
            {
                existingSPWPF.Side = FittingSide.Binaural;
            }
            else
            {
                memoriesWithPotentialFeedback.Add(new PresetWithPotentialFeedback { Index = memoryIndex, Name = name, Side = side.ToFittingSide() });
            }
        }

        private string _feedbackReductionTooltip;

        public string FeedbackReductionTooltip
        {
            get => _feedbackReductionTooltip;
            private set => SetProperty(ref _feedbackReductionTooltip, value);
        }

        public FeedbackCancellerInitializationManager FBCInitializationManager => this.FittingDataManager.FBCInitializationManager;

        #region Close Command
        private DelegateCommand _closeCommand;

        public DelegateCommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new DelegateCommand(CloseCommand_Execute);
                }
                return _closeCommand;
            }
        }

        /// <summary>
        /// Only raises CloseCommandExecuted. What closing means is decided by its subscribers.
        /// </summary>
        private void CloseCommand_Execute(object obj)
        {
            this.FireCloseCommandExecuted();
        }

        public event EventHandler CloseCommandExecuted;

        private void FireCloseCommandExecuted()
        {
            CloseCommandExecuted?.Invoke(this, EventArgs.Empty);
        } 
        #endregion

        #region Run/Cancel Feedback Canceller Command

        /// <summary>
        /// While true, graph refreshes and the memory list rebuild are skipped, and the run command
        /// is disabled.
        /// </summary>
        public bool FBCInitializationInProgress
        {
            get => _fbcInitializationInProgress;
            set
            {
                SetProperty(ref _fbcInitializationInProgress, value);
            }
        }
        private bool _fbcInitializationInProgress;

        /// <summary>
        /// Counts pending refreshes, both synchronous reductions and actions queued on the
        /// dispatcher. While it is above zero, RefreshMaxStableGainGraphs returns early and the
        /// fitting-data handlers don't requery ReduceFeedbackCommand.
        /// </summary>
        private int _numberOfRefreshesQueued;

        /// <summary>
        /// Progress ids in this set are shown with the "both" label when the run targets Binaural,
        /// whatever side reported them.
        /// </summary>
        private static HashSet<MonauralFbcProgressId> _binauralReportingProgressIds { get; } = new HashSet<MonauralFbcProgressId>
        {
            MonauralFbcProgressId.NoFeedbackPathTest,
            MonauralFbcProgressId.RunFeedbackCancellerLvcTest,
            MonauralFbcProgressId.RunFeedbackCancellerStabilityTest
        };

        /// <summary>
        /// Set in ExecuteTalnoMexAsync, read by the completion and progress handlers, and reset to
        /// None at the end of HandleCompletedTalnoMexAsync.
        /// </summary>
        private FittingSide _fbcInitializationSide = FittingSide.None;

        private FBCScreenData _dataTrackingData;

        public AsyncDelegateCommand RunFeedbackCancellerCommand { get; }

        private Task RunFeedbackCanceller_Execute(object obj)
        {
            return this.ExecuteTalnoMexAsync();
        }

        /// <summary>
        /// Enabled when no run is in progress and the runner reports at least one side it can run
        /// for CurrentSide.
        /// </summary>
        private bool RunFeedbackCanceller_CanExecute(object obj)
        {
            return !FBCInitializationInProgress && FBCInitializationManager.TalnomexRunner.CanExecute(CurrentSide) != FittingSide.None;
        }

        /// <summary>
        /// Set by CancelFBCIiAsync to disable a second cancel, and cleared at the end of
        /// ExecuteTalnoMexAsync.
        /// </summary>
        public bool FBCInitializationCancelling { get; set; }

        public AsyncDelegateCommand CancelFeedbackCancellerCommand { get; }

        private Task CancelFeedbackCanceller_Execute(object obj)
        {
            return this.CancelFBCIiAsync();
        }

        /// <summary>
        /// Enabled only during a run that isn't already being cancelled, and only if the runner can
        /// cancel at least one side.
        /// </summary>
        private bool CancelFeedbackCanceller_CanExecute(object obj)
        {
            if (FBCInitializationInProgress && !FBCInitializationCancelling)
            {
                return FBCInitializationManager.TalnomexRunner.CanCancel().Any(canCancel => canCancel);
            }

            return false;
        }

        /// <summary>
        /// Executes the simulation settings navigation command with a null parameter.
        /// </summary>
        public void GetTalnoMexSimulationSettings(FittingSide side)
        {
            _navigationServices.NavigateToSimulateFbcSettingsDialog.Execute(null);
        }

        /// <summary>
        /// Runs the whole process and then its completion handling. It returns before subscribing
        /// to anything or setting any flag if no side is left to target. The using blocks nest the
        /// data tracking transaction, the UI block, the tinnitus pause, the binaural event
        /// transaction and one serialization transaction per side; a null resource in a using
        /// statement is allowed. An exception from the run is logged and shown to the user, and the
        /// completion handling still runs.
        /// </summary>
        private async Task ExecuteTalnoMexAsync()
        {
            // With a CROS transmitter set, the process targets the side returned by OtherSide().
            // Otherwise it targets CurrentSide.
            this._fbcInitializationSide = this.CrosTransmitterSide == FittingSide.None ? this.CurrentSide : this.CrosTransmitterSide.OtherSide();
            var isSimulated = FittingInstrumentUtils.IsInstrumentPairSimulated(this.Instruments);

            if (!isSimulated)
            {
                var disconnectedSides = await this.CheckForDisconnectedSidesAsync(this.CurrentSide);
                // Example: target Binaural with the right instrument disconnected leaves Left. If
                // every targeted side is disconnected, the result is None and the method returns.
                this._fbcInitializationSide = this._fbcInitializationSide.RemoveSide(disconnectedSides);
            }

            if (this._fbcInitializationSide == FittingSide.None)
            {
                return;
            }

            this._logger.Info(FormattableString.Invariant($"TalnoMex starting on {this._fbcInitializationSide}.").MakeSummaryString());

            // The manager is told the targeted side before any prediction, simulation setting or
            // run.
            FBCInitializationManager.TargetingSide = this._fbcInitializationSide;

            if (isSimulated)
            {
                GetTalnoMexSimulationSettings(this._fbcInitializationSide);
            }

            //create prediction curve before running TalnoMex.
            foreach (var measurementSide in this._fbcInitializationSide.Intersect(OptimizeAcousticModelOnSide).GetDormerex2SingleSideIterator())
            {
                _acousticModelOptimization.CachePredictedAverageResponseCurveIfNecessary(measurementSide);
            }
            
            this._logger.Info("Launching Feedback Cancellation process.");
            // Subscribed before the UI-blocking context and transactions are entered. The progress
            // handler is removed in HandleCompletedTalnoMexAsync, and the status handler is removed
            // inside the using block.
            FBCInitializationManager.TalnomexRunner.Status.AnyValueChanged += this.Status_AnyValueChanged;
            FBCInitializationManager.TalnomexRunner.ProgressUpdated += FeedbackCancellationRunner_ProgressTextUpdated;

            // Tinnitus pause managers are taken only for the targeted sides.
            var tinnitusPlayPauseManagers = this.Instruments.ViewFrom(this._fbcInitializationSide).Convert(fi => fi.TinnitusManager.TinnitusPlayPauseManager);

            using (FBCInitializationManager.Subroutines.CreateTalnomexDataTrackingTransaction(this._fbcInitializationSide, CancellationToken.None))
            using (this.ViewModelContext.NavigationServices.AcquireUIBlockingContext(UIActionCategory.FittingAction))
            {
                EventTransactionContext transactionContext = new EventTransactionContext(TransactionType.InstrumentConfigurationEvent);

                // The tinnitus pause is an async-disposable scope, so whatever it paused is
                // released when this block exits, including after a caught exception.
                await using (await tinnitusPlayPauseManagers.GetTinnitusPauseTransactionAsync(this._fbcInitializationSide))
                using (this.FittingDataManager.CreateBinauralEventTransaction(transactionContext))
                using (this.SupportedInstruments.ViewFrom(this._fbcInitializationSide).Left?.VirtualHearingAid?.SerializationOrchestrator?.BeginSerializationTransaction())
                using (this.SupportedInstruments.ViewFrom(this._fbcInitializationSide).Right?.VirtualHearingAid?.SerializationOrchestrator?.BeginSerializationTransaction())
                {
                    // Set inside every transaction, so graph refreshes and the memory list rebuild
                    // are skipped for the whole run.
                    this.FBCInitializationInProgress = true;

                    try
                    {
                        await this.FBCInitializationManager.TalnomexRunner.RunAsync(this._fbcInitializationSide);

                        // Recorded only when RunAsync returns without throwing.
                        // UpdateAutoFitInteractions reads this value.
                        this.FBCInitializationManager.LastUpdateTriggerSource = FeedbackCancellerUpdateSource.FeedbackCancellerScreen;
                    }
                    catch (Exception e)
                    {
                        this.HandleTalnoMexUnexpectedException(e);
                    }

                    // Detached before the transactions close. Later status changes no longer
                    // requery the commands through this handler.
                    FBCInitializationManager.TalnomexRunner.Status.AnyValueChanged -= this.Status_AnyValueChanged;
                }
            }

            // Runs after every transaction and the UI block have been disposed, so the outcome is
            // judged on the committed state.
            await this.HandleCompletedTalnoMexAsync();

            // Also cleared inside HandleCompletedTalnoMexAsync. It is repeated here so the flags
            // are reset whichever path that method takes.
            this.FBCInitializationInProgress = false;
            this.FBCInitializationCancelling = false;

            this.RunFeedbackCancellerCommand.FireCanExecuteChanged();
            this.CancelFeedbackCancellerCommand.FireCanExecuteChanged();
        }

        private void Status_AnyValueChanged(object sender, EventArgs e)
        {
            this.RunFeedbackCancellerCommand.FireCanExecuteChanged();
            this.CancelFeedbackCancellerCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// Disables the cancel command at once by setting the cancelling flag and requerying, and
        /// only then awaits the runner's cancellation.
        /// </summary>
        private async Task CancelFBCIiAsync()
        {
            this.FBCInitializationCancelling = true;

            this.RunFeedbackCancellerCommand.FireCanExecuteChanged();
            this.CancelFeedbackCancellerCommand.FireCanExecuteChanged();

            // The runner is cancelled for both sides whatever side was targeted.
            // FBCInitializationCancelling stays true until ExecuteTalnoMexAsync finishes.
            await FBCInitializationManager.TalnomexRunner.CancelAsync(FittingSide.Binaural);

            _logger.Info(FormattableString.Invariant($"TalnoMex cancelled on {this._fbcInitializationSide}").MakeSummaryString());
        }

        /// <summary>
        /// Decides whether the run succeeded, updates the label, clears the undo history, applies
        /// optimization on success, auto-adjusts, refreshes the screen and signals completion.
        /// Success needs the runner's combined status to be CompletedSuccessfully and every
        /// targeted side to be Initialized. Example: target Left with Left Initialized and Right
        /// NotInitialized counts as success.
        /// </summary>
        private async Task HandleCompletedTalnoMexAsync()
        {
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();

            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                // Off the UI thread the method re-enters itself through the dispatcher and awaits
                // the re-entered call; the GC compaction above also runs a second time on the
                // re-entry.
                await System.Windows.Application.Current.Dispatcher.Invoke(() => this.HandleCompletedTalnoMexAsync());
                return;
            }

            LongRunningProcessState combinedStatus = FBCInitializationManager.TalnomexRunner.Status.Binaural;
            var talnomexPassFailStatus = this._feedbackCancellationFeaturePair.Convert(feature => feature.FeedbackCancellerInitializationState);
            // Only the targeted sides are checked, so an untargeted side's state can't turn a run
            // into a failure.
            var success = combinedStatus == LongRunningProcessState.CompletedSuccessfully && talnomexPassFailStatus.ViewFrom(this._fbcInitializationSide).All(state => state == FeedbackCancellerInitializationState.Initialized);

            using (ProFitLoggingBlock block = this._logger.CreateBlock(LogLevel.Info, this._logger.MakeSummaryString(FormattableString.Invariant($"TalnoMex completed on {this._fbcInitializationSide}. Success = {success}"))))
            {
                if (!success)
                {
                    // The extra detail line is written only for failures, with the combined status
                    // and both sides' states.
                    block.AppendLine($"Status = {combinedStatus}, Left = {talnomexPassFailStatus.Left}, Right = {talnomexPassFailStatus.Right}");
                }
            }

            this._logger.Info("Checking for disconnected sides after TalnoMex completion.");
            // Only the check itself is done here. Unlike in ExecuteTalnoMexAsync, the returned
            // sides don't change the targeted side.
            await this.CheckForDisconnectedSidesAsync(this._fbcInitializationSide);

            // Removed only after the run has finished, so progress labels keep updating until this
            // point.
            FBCInitializationManager.TalnomexRunner.ProgressUpdated -= FeedbackCancellationRunner_ProgressTextUpdated;

            FeedbackCancellerMainLabel = success ?
                GetTranslatorString(ProFitStringKeys.FBC_Completed, this.FeatureName) :
                GetTranslatorString(ProFitStringKeys.FBC_CalculateXLabel, this.FeatureName);

            foreach (FittingSide individualProcessedSide in this._fbcInitializationSide.GetSingleSideIterator())
            {
                // A side whose feedback cancellation feature is missing is logged as
                // NotInitialized.
                var result = this.Instruments[individualProcessedSide].VirtualHearingAid.GetComponent<IFeedbackCancellationFeature>()?.FeedbackCancellerInitializationState ?? FeedbackCancellerInitializationState.NotInitialized;
                this._logger.Info(FormattableString.Invariant($"TalnoMex process result for {individualProcessedSide}: {result}"));
            }

            // Clears the undo history, so nothing done before or during the run can be undone from
            // here.
            GlobalFittingData.Instance.UndoMgr.ClearStacks();

            // Optimization runs only after success. Its exceptions are reported to the user but
            // don't stop the remaining steps.
            if (success)
            {
                try
                {
                    await this.ApplyAmoRecommendations();
                }
                catch (Exception e)
                {
                    this.HandleTalnoMexUnexpectedException(e);
                }
            }

            FBCInitializationManager.Subroutines.AutoAdjustIfNecessary(this._fbcInitializationSide);

            // Cleared before the refreshes below, because RefreshMaxStableGainGraphs and the
            // memory list rebuild skip their work while it is true.
            FBCInitializationInProgress = false;
            RefreshAdjustmentViewModels();
            RefreshMaxStableGainGraphs();

            ReduceFeedbackCommand.FireCanExecuteChanged();
            this.RunFeedbackCancellerCommand.FireCanExecuteChanged();
            this.CancelFeedbackCancellerCommand.FireCanExecuteChanged();

            FBCInitializationManager.FireTalnomexComplete();

            // This must come before the side is reset, because the transaction is created for the
            // targeted side and then disposed at once.
            EventTransactionManager.CreateEventTransactionForFittingSide(null, this._fbcInitializationSide).Dispose();
            this._fbcInitializationSide = FittingSide.None;
        }

        /// <summary>
        /// Applies optimization only on sides that were both targeted and marked for optimization.
        /// Example: target Binaural with optimization on Left applies to Left only. The changes run
        /// inside one binaural event transaction and the undo history is cleared afterwards. The
        /// target match prompt is shown only for the sides the strategy reports as changed.
        /// </summary>
        private async Task ApplyAmoRecommendations()
        {
            FittingSide intersectionBetweenTargetingSide = this._fbcInitializationSide.Intersect(OptimizeAcousticModelOnSide);
            if (intersectionBetweenTargetingSide == FittingSide.None)
            {
                this._logger.Info("No acoustic modeling recommendations are available. Skipping application.");
                // Don't need to clear the stacks because FBC process sets this stack prior to doing anything.
                return;
            }

            FittingSide operationPerformedOnSide = FittingSide.None;
            EventTransactionContext context = new EventTransactionContext(TransactionType.InstrumentConfigurationEvent);
            using (this.FittingDataManager.CreateBinauralEventTransaction(context))
            {
                operationPerformedOnSide = await this._acousticModelOptimization.GetAcousticOptionOptimizationRecommendationsAndApplyIfApplicableAsync(intersectionBetweenTargetingSide);
            }

            GlobalFittingData.Instance.UndoMgr.ClearStacks();

            if (operationPerformedOnSide == FittingSide.None)
            {
                this._logger.Info("No acoustic modeling recommendations were applied. The target match prompt will not be displayed.");
                return;
            }

            this._acousticModelOptimization.QueryUserAndPerformOptionalTargetMatch(operationPerformedOnSide);
        }

        /// <summary>
        /// Turns a progress report into the main label. Example: NoFeedbackPathTest reported from
        /// Right while targeting Binaural shows the "both" text, and the same report while
        /// targeting Right shows the right text. A side other than Left, Right or Binaural throws.
        /// Ids with no label case set the label to null.
        /// </summary>
        private void FeedbackCancellationRunner_ProgressTextUpdated(object sender, MonauralFbcProgress progress)
        {
            PRINOZO.Common.ComponentFramework.Data.Side side = progress.Side;

            var fittingSide = _binauralReportingProgressIds.Contains(progress.Id) && this._fbcInitializationSide == FittingSide.Binaural ? FittingSide.Binaural : side.ToFittingSide();

            string sideCode;
            switch (fittingSide)
            {
                case FittingSide.Binaural:
                    sideCode = UITranslator.GetString(ProFitStringKeys.FBC_Both);
                    break;
                case FittingSide.Right:
                    sideCode = UITranslator.GetString(ProFitStringKeys.FBC_Right);
                    break;
                case FittingSide.Left:
                    sideCode = UITranslator.GetString(ProFitStringKeys.FBC_Left);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(progress.Side));
            }

            string displayProgressLabel;

            switch (progress.Id)
            {
                case MonauralFbcProgressId.NoFeedbackPathTest:
                    displayProgressLabel = UITranslator.GetFormattedString(ProFitStringKeys.FBC_ProcessingXLabel, this.FeatureName);
                    break;
                case MonauralFbcProgressId.SendingInitialGainSettings:
                    displayProgressLabel = UITranslator.GetFormattedString(ProFitStringKeys.FBC_SettingXToYLabel, this.FeatureName, this.FeatureName, sideCode);
                    break;
                case MonauralFbcProgressId.RunFeedbackCancellerLvcTest:
                    displayProgressLabel = UITranslator.GetFormattedString(ProFitStringKeys.FBC_TestingXLevelsYLabel, this.FeatureName, sideCode);
                    break;
                case MonauralFbcProgressId.RunFeedbackCancellerStabilityTest:
                    displayProgressLabel = UITranslator.GetFormattedString(ProFitStringKeys.FBC_TestingStableXSettingsYLabel, this.FeatureName, this.FeatureName, sideCode);
                    break;
                case MonauralFbcProgressId.RunFeedbackCancellerFrequencyResponseTest:
                    displayProgressLabel = UITranslator.GetFormattedString(ProFitStringKeys.FBC_LowFrequencyResponseTestingXLabel, this.FeatureName, this.FeatureName, sideCode);
                    break;
                case MonauralFbcProgressId.CalculatingBandSpecificFeedbackResults:
                    displayProgressLabel = UITranslator.GetFormattedString(ProFitStringKeys.FBC_ComputingFeedbackCancellationResultsForXLabel, this.FeatureName, this.FeatureName, sideCode);
                    break;
                case MonauralFbcProgressId.NoneProgressWasTooFastToCaptureOnTheUI:
                case MonauralFbcProgressId.DemonstratingCancellation:
                case MonauralFbcProgressId.SendingDefaultGainSettings:
                case MonauralFbcProgressId.RestoringPreviousSettings:
                default:
                    displayProgressLabel = null;
                    break;
            }

            this.FeedbackCancellerMainLabel = displayProgressLabel;
        }

        /// <summary>
        /// Logs first and then shows the message on the UI thread. Off that thread the message is
        /// shown through the dispatcher's synchronous Invoke.
        /// </summary>
        private void HandleTalnoMexUnexpectedException(Exception e)
        {
            _logger.Error("FBC Unexpected Exception", e);

            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(ShowErrorMessageToUser);
                return;
            }

            ShowErrorMessageToUser();
        }

        private void ShowErrorMessageToUser()
        {
            SimpleCustomWpfMessageBox.Show(GetTranslatorString(ProFitStringKeys.FBC_UnexpectedExceptionBody, this.FeatureName), UITranslator.GetString(ProFitStringKeys.SimpleCustomMessageBox_ErrorTitle), MessageBoxButtons.OK, CustomMessageBoxIcon.Warning);
        }

        /// <summary>
        /// Simulated pairs are never reported as disconnected. Only real pairs ask the fitting
        /// services.
        /// </summary>
        private async Task<FittingSide> CheckForDisconnectedSidesAsync(FittingSide sidesToCheck)
        {
            if (FittingInstrumentUtils.IsInstrumentPairSimulated(Instruments))
            {
                return FittingSide.None;
            }
            return await FittingDataManager.CommServices.GetInterface<IFittingServices>().VerifyIfAnySidesAreDisconnectedAsync(sidesToCheck);
        }
        #endregion

        //The fitting changed a lot if the memory index was changed, an imported fitting from Noah, or a new model was imported; in these cases, the screen needs to be refreshed
        private void CurrentPresetEnvironmentChanged(object sender, EventArgs e)
        {
            // The counter is raised now and lowered inside the queued action, so refreshes from
            // data-change events in between are suppressed. Example: two events arrive before the
            // dispatcher runs, making the counter 2. The first action lowers it to 1, and its
            // graph refresh returns early. The second lowers it to 0 and refreshes.
            _numberOfRefreshesQueued++;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                _numberOfRefreshesQueued--;
                RefreshAdjustmentViewModels();
                RefreshMaxStableGainGraphs();
                ReduceFeedbackCommand.FireCanExecuteChanged();
            }));

        }
        
        /// <summary>
        /// The index is updated immediately so that the sensitivity checks see it. The graph
        /// refresh, flagged as a preset change, is queued on the dispatcher.
        /// </summary>
        private void CurrentPresetIndexChanged(object sender, EventArgs e)
        {
            // Any read of DoesPresetHaveFBCSensitivityAdjustment after this line uses the new
            // memory.
            _currentPresetIndex = _currentPresetIndexProvider.CurrentMemoryIndex;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                RefreshMaxStableGainGraphs(true);
            }));
        }

        /// <summary>
        /// Subscribes on every supported instrument. UnbindToSameInstrumentConnectedChanged removes
        /// the same handlers in SetInactive.
        /// </summary>
        private void BindToSameInstrumentConnectedChanged()
        {
            foreach (var instrument in SupportedInstruments)
            {
                instrument.InstrumentConnectionStatusChanged += FittingInstrumentConnectionStatusChanged;
            }
        }

        private void UnbindToSameInstrumentConnectedChanged()
        {
            foreach (var instrument in SupportedInstruments)
            {
                instrument.InstrumentConnectionStatusChanged -= FittingInstrumentConnectionStatusChanged;
            }
        }

        /// <summary>
        /// A connection change only requeries the run and cancel commands. It doesn't refresh the
        /// graphs.
        /// </summary>
        private void FittingInstrumentConnectionStatusChanged(object sender, ProFit.Framework.Communications.Interfaces.InstrumentConnectionStatusEventArgs e)
        {
            this.RunFeedbackCancellerCommand.FireCanExecuteChanged();
            this.CancelFeedbackCancellerCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// Returns early when the change is a current-preset change, so this handler causes no
        /// refresh for it. For other changes the graphs are refreshed, and adjustment view models
        /// are rebuilt only on a model change. ReduceFeedbackCommand is not requeried while a
        /// refresh is pending, because the pending work requeries it itself.
        /// </summary>
        protected override void LeftFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            base.LeftFI_FittingDataChanged(sender, e);

            if (e.CurrentPresetChanged)
            {
                return;
            }

            RefreshMaxStableGainGraphs();

            if (e.ModelChanged)
            {
                RefreshAdjustmentViewModels();
            }

            if (_numberOfRefreshesQueued <= 0)
            {
                ReduceFeedbackCommand.FireCanExecuteChanged();
            }
        }

        /// <summary>
        /// Handles the right instrument exactly as LeftFI_FittingDataChanged handles the left.
        /// </summary>
        protected override void RightFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            base.RightFI_FittingDataChanged(sender, e);

            if (e.CurrentPresetChanged)
            {
                return;
            }

            RefreshMaxStableGainGraphs();

            if (e.ModelChanged)
            {
                RefreshAdjustmentViewModels();
            }

            if (_numberOfRefreshesQueued <= 0)
            {
                ReduceFeedbackCommand.FireCanExecuteChanged();
            }
        }

        /// <summary>
        /// An audiogram change rebuilds the adjustment view models but doesn't refresh the graphs.
        /// </summary>
        private void FeedbackCancellerViewModel_AudiogramChanged(object sender, AudiogramChangedEventArgs e)
        {
            RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Formats the translated template with the invariant culture, filling its placeholders in
        /// the order of args.
        /// </summary>
        private static string GetTranslatorString(ProFitStringKeys inspireStringKey, params string[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(inspireStringKey), args);
        }

        public bool IsAutoFitSupported { get; }

        private bool _showAutoFitInteractionText;
        private string _autoFitMarkdownText;
        private readonly AutoFitManager _autoFitManager;

        public bool ShowAutoFitInteractionText
        {
            get => _showAutoFitInteractionText;
            set => SetProperty(ref _showAutoFitInteractionText, value);
        }

        public string AutoFitMarkdownText
        {
            get => _autoFitMarkdownText;
            set => SetProperty(ref _autoFitMarkdownText, value);
        }

        /// <summary>
        /// Chooses between three states in priority order. If auto fit isn't supported, the text is
        /// hidden. If the last update came from the auto fit screen, the applied text is shown. If
        /// auto fit is enabled on no side, the prompt is shown. In every other case the text is
        /// hidden.
        /// </summary>
        public void UpdateAutoFitInteractions()
        {
            if (!IsAutoFitSupported)
            {
                AutoFitMarkdownText = "";
                ShowAutoFitInteractionText = false;
                return;
            }

            if (this.FBCInitializationManager.LastUpdateTriggerSource == FeedbackCancellerUpdateSource.AutoFitScreen)
            {
                AutoFitMarkdownText = UITranslator.GetFormattedString(ProFitStringKeys.AutoFit_FBC_Applied, this.AutoFitUri);
                ShowAutoFitInteractionText = true;
            }
            else if (_autoFitManager.AutoFitResultCache.AutoFitEnabledSide == FittingSide.None)
            {
                AutoFitMarkdownText = UITranslator.GetFormattedString(ProFitStringKeys.AutoFit_FBC_Prompt, this.AutoFitUri);
                ShowAutoFitInteractionText = true;
            }
            else
            {
                AutoFitMarkdownText = "";
                ShowAutoFitInteractionText = false;
            }
        }

        /// <summary>
        /// Updates the text only when auto fit is supported, although UpdateAutoFitInteractions
        /// would also hide the text on its own.
        /// </summary>
        private void FBCInitializationManager_TriggerSourceUpdated(object sender, EventArgs e)
        {
            if (IsAutoFitSupported)
            {
                UpdateAutoFitInteractions();
            }
        }

        /// <summary>
        /// Each change in the auto fit result cache's sides recomputes the auto fit text, because
        /// its enabled side decides between the prompt and no text.
        /// </summary>
        private void AutoFitResultCache_SideUpdated(object sender, FittingSideValueChangedEventArgs<IReadOnlyPair<Application.FittingLogicCore.AutoFit.AdaptedAutoFitResult>> e)
        {
            UpdateAutoFitInteractions();
        }
    }
}
