/*
 * Backs a panel that lists the gestures of the left and right instruments, groups the functions
 * those gestures offer, and exposes two binaural boolean adjustments (T2 and E2E autophone) plus
 * demo-mode controls to bindings. SetActive reads the instruments and subscribes to adjustment,
 * undo, wireless-state and demo-mode events. It then builds Gestures, builds the
 * FunctionViewModels from them, and populates a selection manager that both share. SetInactive
 * detaches the same handlers and disposes and clears what SetActive built, so the two calls must
 * come in pairs. Adjustment events go through AdjustmentChanged to RefreshAdjustmentViewModels,
 * which rebuilds the adjustment view models and raises change notifications for the properties
 * derived from them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection
{
    /// <summary>
    /// NonShared makes the composition container create a new instance for each import, so two
    /// consumers never share gesture lists, subscriptions or demo-mode state.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ConfigurationPanelViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Rebuilt by RefreshAdjustmentViewModels and null before the first refresh; every T2
        /// property treats a null view model or a null side adjustment as unsupported.
        /// </summary>
        private BinauralBooleanAdjustmentCompositeViewModel _t2AdjustmentVM;
        /// <summary>
        /// Assigned only when SupportedSide is Binaural; for a monaural fitting it stays null, so
        /// every E2E autophone property reports false.
        /// </summary>
        private BinauralBooleanAdjustmentCompositeViewModel _atrAdjustmentVM;
        /// <summary>
        /// The four raw adjustments captured in SetActive so that SetInactive detaches from the
        /// same instances it subscribed to; each may be null when that instrument lacks the
        /// feature.
        /// </summary>
        private IAdjustment<bool> _leftAutophoneE2EAdjustment;
        private IAdjustment<bool> _rightAutophoneE2EAdjustment;
        private IAdjustment<bool> _leftT2Adjustment;
        private IAdjustment<bool> _rightT2Adjustment;
        /// <summary>
        /// Shared by every GestureViewModel and FunctionViewModel; a new one is created in each
        /// SetActive and disposed in SetInactive, so it is valid only while the panel is active.
        /// </summary>
        private UserControlSelectionManager _selectionManager;
        /// <summary>
        /// One user controls feature per instrument, stored in SetActive and reused in SetInactive
        /// to detach the tap handlers, and read by SupportedT2RemoteType.
        /// </summary>
        IReadOnlyPair<IUserControlsFeature> _userControlFeatures;
        /// <summary>
        /// Held from the start of entering demo mode until demo mode ends; it is disposed and
        /// cleared either when entry fails or when the demo manager reports leaving.
        /// </summary>
        private IDisposable demoModeUIBlockingContext;
        private bool _isInDemoMode = false;
        private AsyncDelegateCommand _startStopDemoModeCommand;
        /// <summary>
        /// Both indicator pairs are created only when demo mode is supported; otherwise they stay
        /// null.
        /// </summary>
        private PairViewModel<IndicatorGroupViewModel> _toneIndicatorGroups;
        private PairViewModel<IndicatorGroupViewModel> _speechIndicatorGroups;

        public IUndoManager UndoManager { get; private set; }

        /// <summary>
        /// One entry per distinct gesture key across both sides, added in rank order by SetActive
        /// and emptied by SetInactive.
        /// </summary>
        public IList<BinauralGestureViewModel> Gestures { get; } = new List<BinauralGestureViewModel>();

        /// <summary>
        /// Unordered backing list filled by SetupUserControlFunctions; the public properties return
        /// sorted copies of it.
        /// </summary>
        private readonly List<FunctionViewModel> _userControlFunctions = new List<FunctionViewModel>();

        /// <summary>
        /// The commands are created once here and outlive activation. The demo command's CanExecute
        /// reads SupportsUserControlDemoMode, which is false until SetActive sets it, so the
        /// command starts disabled.
        /// </summary>
        [ImportingConstructor]
        public ConfigurationPanelViewModel(IFittingViewModelContext context, IUndoManager undoManager)
            : base(context)
        {
            UndoManager = undoManager;
            UncheckFunctionsCommand = new DelegateCommand(ExecuteUncheckFunctions);
            NavigateToTinnitusCommand = GetNavigationCommand(commands => commands.NavigateToTinnitus);
            NavigateToMemoriesCommand = GetNavigationCommand(commands => commands.NavigateToMemories);
            NavigateToIndicatorsCommand = GetNavigationCommand(commands => commands.NavigateToIndicators);
            StartStopDemoModeCommand = new AsyncDelegateCommand(ExecuteStartStopDemoMode, CanExecuteDemoMode);
        }

        /// <summary>
        /// Lazily projects each binaural gesture to its left monaural view model and skips gestures
        /// whose supported side excludes left; each enumeration reads the current Gestures.
        /// </summary>
        public IEnumerable<IGestureViewModel> LeftGestures
        {
            get { return Gestures.Where(x => x.MonauralGestureViewModels.SupportedSide.IsSideIncluded(PRINOZO.Common.ComponentFramework.Data.Side.Left)).Select(x => x.MonauralGestureViewModels.Left); }
        }

        /// <summary>
        /// Same projection for the right side; the gestures in this sequence and in LeftGestures
        /// can differ in count.
        /// </summary>
        public IEnumerable<IGestureViewModel> RightGestures
        {
            get { return Gestures.Where(x => x.MonauralGestureViewModels.SupportedSide.IsSideIncluded(PRINOZO.Common.ComponentFramework.Data.Side.Right)).Select(x => x.MonauralGestureViewModels.Right); }
        }

        /// <summary>
        /// Returns a new list sorted by function-type rank on each read, so callers may remove
        /// items without touching _userControlFunctions.
        /// </summary>
        public IList<FunctionViewModel> UserControlFunctions
        {
            get { return _userControlFunctions.OrderBy(f => f.FunctionType.GetOrderRank()).ToList(); }
        }

        /// <summary>
        /// Relies on UserControlFunctions handing out a fresh list, because the filter removes
        /// items in place.
        /// </summary>
        public IList<FunctionViewModel> DisplayedUserControlFunctions
        {
            get { return FilterUserControlFunctions(UserControlFunctions); }
        }

        /// <summary>
        /// Drops a function when exactly one gesture offers it and that gesture offers nothing
        /// else. Example: gesture A supports only VolumeControl and no other gesture lists it, so
        /// the count is 1, the flag is set and it is removed. If gesture B also lists it, the count
        /// becomes 2 and it stays. Mutates and returns the list it is given.
        /// </summary>
        private IList<FunctionViewModel> FilterUserControlFunctions(IList<FunctionViewModel> functionViewModels)
        {
            List<FunctionViewModel> functionsToRemove = new List<FunctionViewModel>();

            foreach (FunctionViewModel functionViewModel in functionViewModels)
            {
                int matchFunctionCount = 0;
                bool isSoloFunctionisGestureOnly = false;

                foreach (var gestureViewModel in Gestures)
                {
                    // Compares mapped function types, so a gesture counts at most once per
                    // function even if several of its functions map to the same type.
                    if (gestureViewModel.SupportedFunctions.Select(x => x.ToUserControlFunctionType()).Contains(functionViewModel.FunctionType))
                    {
                        matchFunctionCount++;
                        
                        if (gestureViewModel.SupportedFunctions.Count() == 1)
                        {
                            isSoloFunctionisGestureOnly = true;
                        }
                    }
                }
                
                if (matchFunctionCount == 1 && isSoloFunctionisGestureOnly)
                {
                    functionsToRemove.Add(functionViewModel);
                }
            }

            // Removal is deferred to a second loop because removing from a List during its own
            // foreach throws InvalidOperationException.
            foreach (var removeItem in functionsToRemove)
            {
                functionViewModels.Remove(removeItem);
            }

            return functionViewModels;
        }

        /// <summary>
        /// Builds one FunctionViewModel per distinct non-default function type found among the
        /// functions of the current Gestures. Each one holds every function that type includes.
        /// Needs Gestures and _selectionManager to be set up first; animate is passed through to
        /// each view model.
        /// </summary>
        private void SetupUserControlFunctions(bool animate)
        {
            _userControlFunctions.Clear();
            List<UserControlFunction> functions = GetUserControlFunctions();

            functions.Select(function => function.ToUserControlFunctionType())
                    .Distinct()
                    .Where(functionType => functionType != default)
                    .ForEach(functionType =>
                    {
                        IList<UserControlFunction> userControlFunctions = new List<UserControlFunction>();
                        // Membership uses IncludesFunction rather than equality of mapped types,
                        // so which functions a view model groups follows that method's rule.
                        functions.Where(function => functionType.IncludesFunction(function)).ForEach(function => { userControlFunctions.Add(function); });
                        if (userControlFunctions.Any())
                        {
                            _userControlFunctions.Add(new FunctionViewModel(functionType, userControlFunctions.AsReadOnlyList(), _selectionManager, ViewModelContext.WirelessFeatureStateProvider, animate));
                        }
                    });
        }
        /// <summary>
        /// Runs on every AdjustmentChanged as well as from the base class. The base refresh comes
        /// first, then the T2 view model, then (binaural only) the E2E autophone view model, and
        /// finally the tap sensitivity of each tap gesture. Each rebuild is followed by its change
        /// notifications.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();

            // The NeverApplyChangesBinaurally factory is used when SupportsE2eCommunication is
            // true and the plain boolean factory otherwise. Both get the same label and tooltip.
            var t2AdjustmentFactory = SupportsE2eCommunication ? new NeverApplyChangesBinaurallyBooleanAdjustmentViewModelFactory() : new BooleanAdjustmentViewModelFactory();
            t2AdjustmentFactory.Name = UITranslator.GetString(ProFitStringKeys.DORMEREXWeb_ConfigurationPage_TouchTone_EnableLabel);
            t2AdjustmentFactory.GetToolTip = (adj, side) => UITranslator.GetString(ProFitStringKeys.DORMEREXWeb_ConfigurationPage_TouchTone_EnableToolTip);
            // Evaluated per fitting instrument with null-conditional access, so an instrument
            // without the feature produces a null adjustment. The session-notes entry is the HFTD
            // one only for HighFrequencyToneDetectorRemote; DualToneMultifrequency and any other
            // type use the DTMF entry, and a missing feature gives null details.
            _t2AdjustmentVM = RefreshAdjustmentViewModel(_t2AdjustmentVM, t2AdjustmentFactory, fitting => CreateAdjustmentInfo<bool>(
                        fitting.VirtualHearingAid?.GetComponent<IUserControlsFeature>()?.IsTouchToneRemoteControlEnabled,
                        new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.DORMEREXWeb_ConfigurationPage_TouchTone_EnableToolTip), false, UndoTextTypeOption.UseBaseText),
                        fitting.VirtualHearingAid?.GetComponent<IUserControlsFeature>() != null ? SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(fitting.VirtualHearingAid.GetComponent<IUserControlsFeature>().SupportedT2RemoteType switch
                        {
                            T2RemoteControlType.DualToneMultifrequency => SessionNotesAdjustment.DTMFTouchToneRemoteControlEnable,
                            T2RemoteControlType.HighFrequencyToneDetectorRemote => SessionNotesAdjustment.HFTDTouchToneRemoteControlEnable,
                            _ => SessionNotesAdjustment.DTMFTouchToneRemoteControlEnable,
                        }) : null
                    ));

            // Raised after _t2AdjustmentVM is replaced so that bindings reread Supported, Enabled
            // and Checked from the new instance.
            RefreshT2();

            // The E2E autophone view model is only rebuilt for binaural fittings; otherwise the
            // previous value is kept.
            if (SupportedSide == FittingSide.Binaural)
            {
                var autophoneAdjustmentFactory = SupportsE2eCommunication ? new NeverApplyChangesBinaurallyBooleanAdjustmentViewModelFactory() : new BooleanAdjustmentViewModelFactory();
                autophoneAdjustmentFactory.Name = UITranslator.GetString(ProFitStringKeys.DORMEREXWeb_ConfigurationPage_TransparentSound_Label);
                autophoneAdjustmentFactory.GetToolTip = (adj, side) => UITranslator.GetString(ProFitStringKeys.DORMEREXWeb_ConfigurationPage_TransparentSound_EnableToolTip);
                _atrAdjustmentVM = RefreshAdjustmentViewModel(_atrAdjustmentVM, autophoneAdjustmentFactory, fitting => CreateAdjustmentInfo<bool>(
                            fitting.VirtualHearingAid?.GetComponent<IAudioInputFeature>()?.GMRActiveE2E,
                            new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.DORMEREXWeb_ConfigurationPage_TransparentSound_EnableToolTip), false, UndoTextTypeOption.UseBaseText)));
                RefreshE2EAutophone();
            }

            // Only tap gestures carry a sensitivity adjustment; each receives the callback and
            // passes its existing instance back in for reuse.
            Gestures.Where(x => x.GestureType == UserControlGesture.GestureTap).ForEach(x =>
            {
                x.RefreshTapSensitivityViewModel(RefreshTapSensitivityAdjustment);
            });
        }

        /// <summary>
        /// Rebuilds or reuses a tap-sensitivity option view model using BinauralEnablingMode.OR.
        /// Unlike the T2 lambda, it dereferences VirtualHearingAid and the feature directly, so it
        /// depends on being reached only for instruments that have both.
        /// </summary>
        private BinauralOptionAdjustmentCompositeViewModel RefreshTapSensitivityAdjustment(BinauralOptionAdjustmentCompositeViewModel existingTapAdjustment)
        {
            return RefreshAdjustmentViewModel(existingTapAdjustment, new OptionAdjustmentViewModelFactory<TapSensitivity>(BinauralEnablingMode.OR),
                    fi =>
                        CreateAdjustmentInfo(fi.VirtualHearingAid.GetComponent<IUserControlsFeature>().TapSensitivity,
                                              new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.DORMEREXProgram_Configuration_AdditionalInfo), false, UndoTextTypeOption.IncreaseDecrease),
                                              SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.DoubleTapSensitivity))
                );
        }

        /// <summary>
        /// The Enabled properties depend on CurrentSide, so they are re-raised whenever the side
        /// changes.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            OnPropertyChanged("LeftE2EAutophoneEnabled");
            OnPropertyChanged("RightE2EAutophoneEnabled");
            base.OnSideChanged(e);
        }

        /// <summary>
        /// Order matters here. The selection manager must exist before the GestureViewModels that
        /// take it, Gestures must be filled before SetupUserControlFunctions reads them, and
        /// functions must exist before PopulateGestures. base.SetActive runs last.
        /// </summary>
        protected override void SetActive()
        {
            // Null-conditional reads leave a field null when the instrument or feature is missing,
            // and that null skips the subscription below.
            _leftAutophoneE2EAdjustment = GetInstrument(PRINOZO.Common.ComponentFramework.Data.Side.Left).VirtualHearingAid?.GetComponent<IAudioInputFeature>()?.GMRActiveE2E;
            _rightAutophoneE2EAdjustment = GetInstrument(PRINOZO.Common.ComponentFramework.Data.Side.Right).VirtualHearingAid?.GetComponent<IAudioInputFeature>()?.GMRActiveE2E;
            _leftT2Adjustment = GetInstrument(PRINOZO.Common.ComponentFramework.Data.Side.Left).VirtualHearingAid?.GetComponent<IUserControlsFeature>()?.IsTouchToneRemoteControlEnabled;
            _rightT2Adjustment = GetInstrument(PRINOZO.Common.ComponentFramework.Data.Side.Right).VirtualHearingAid?.GetComponent<IUserControlsFeature>()?.IsTouchToneRemoteControlEnabled;

            if (_leftAutophoneE2EAdjustment != null)
            {
                _leftAutophoneE2EAdjustment.PositionChanged += AdjustmentChanged;
                _leftAutophoneE2EAdjustment.EnabledChanged += AdjustmentChanged;
            }

            if (_rightAutophoneE2EAdjustment != null)
            {
                _rightAutophoneE2EAdjustment.PositionChanged += AdjustmentChanged;
                _rightAutophoneE2EAdjustment.EnabledChanged += AdjustmentChanged;
            }

            if (_leftT2Adjustment != null)
            {
                _leftT2Adjustment.PositionChanged += AdjustmentChanged;
                _leftT2Adjustment.EnabledChanged += AdjustmentChanged;
            }

            if (_rightT2Adjustment != null)
            {
                _rightT2Adjustment.PositionChanged += AdjustmentChanged;
                _rightT2Adjustment.EnabledChanged += AdjustmentChanged;
            }

            // Stored so SetInactive can find the same tap adjustments; only instruments whose
            // feature has a GestureTap entry are subscribed.
            _userControlFeatures = Instruments.Convert(x => x.VirtualHearingAid?.GetComponent<IUserControlsFeature>());
            _userControlFeatures.Where(uc => uc.Gestures.ContainsKey(UserControlGesture.GestureTap))
                .Select(uc => uc.Gestures[UserControlGesture.GestureTap]).ForEach(tap =>
                {
                    tap.PositionChanged += AdjustmentChanged;
                });

            // The microphone-muted and T2 warning getters query the hearing aids directly, so an
            // undo stack change re-raises them.
            UndoManager.UndoStackChanged += UndoManager_UndoStackChanged;

            // A fresh manager per activation, bound to this view model and the shared input
            // tracker.
            _selectionManager = new UserControlSelectionManager(this, ProFit.Controls.General.WPF.InputTracker.InputTracker.Instance);
            ViewModelContext.WirelessFeatureStateProvider.ScifStateChanged += WirelessFeatureStateProvider_ScifStateChanged;

            // Builds per side a dictionary of non-transmitter gesture adjustments keyed by
            // gesture, and collects every key from either side. The source is a dictionary, so
            // ToDictionary sees no duplicate keys.
            Pair<IDictionary<UserControlGesture, IGestureAdjustment>> gestureAdjustmentPair = new Pair<IDictionary<UserControlGesture, IGestureAdjustment>>();
            IEnumerable<UserControlGesture> gestureKeys = new List<UserControlGesture>();
            foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                List<IGestureAdjustment> gestureAdjustment = GetGestureAdjustments(side);
                gestureKeys = gestureKeys.Concat(gestureAdjustment.Select(x => x.UserControlGesture));
                gestureAdjustmentPair[side] = gestureAdjustment.ToDictionary(adj => adj.UserControlGesture, adj => adj);
            }

            // Distinct merges keys that exist on both sides and OrderBy fixes the display order.
            // Example: left {Tap, Press} and right {Tap} give Tap and Press once each, sorted by
            // rank.
            gestureKeys = gestureKeys.Distinct().OrderBy(g => g.GetOrderRank());

            // Transmitter-specific gestures are read only for an NFMI CROS device, from the
            // instrument at SupportedSide.ForceMonaural(Right); otherwise the list is empty.
            List<IGestureAdjustment> transmitterSpecificGestureAdjustments = IsNFMICrosDevice
            ? GetTransmitterSpecificGestureAdjustments(SupportedSide.ForceMonaural(PRINOZO.Common.ComponentFramework.Data.Side.Right))
            : new List<IGestureAdjustment>();

            // A side without the key gets a DummyGestureViewModel, so every
            // BinauralGestureViewModel has both sides filled.
            foreach (var gestureKey in gestureKeys)
            {
                Pair<IGestureViewModel> gestureViewModels = new Pair<IGestureViewModel>();
                foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
                {
                    if (gestureAdjustmentPair[side].ContainsKey(gestureKey))
                    {
                        gestureViewModels[side] = new GestureViewModel(gestureAdjustmentPair[side][gestureKey], _selectionManager, side, SupportsE2eCommunication, ViewModelContext.CurrentSideProvider, EventTransactionManager, Instruments[side], GetFunctionViewModel, ProFit.Controls.General.WPF.InputTracker.InputTracker.Instance);
                    }
                    else
                    {
                        gestureViewModels[side] = new DummyGestureViewModel(gestureKey, SupportsE2eCommunication);
                    }
                }

                // When a transmitter gesture matches gestureKey.GetTransmitterGesture(), it
                // replaces the view model on the side given by GetOtherSide of the forced side.
                if (transmitterSpecificGestureAdjustments.Any())
                {
                    var sideForTransmitterSpecificGesture = SupportedSide.ForceMonaural(PRINOZO.Common.ComponentFramework.Data.Side.Right).GetOtherSide();
                    var txGesture = gestureKey.GetTransmitterGesture();

                    var txGestureAdjustment = transmitterSpecificGestureAdjustments.FirstOrDefault(g => g.UserControlGesture == txGesture);
                    if (txGestureAdjustment != null)
                    {
                        gestureViewModels[sideForTransmitterSpecificGesture] =
                            new GestureViewModel(txGestureAdjustment,
                                _selectionManager,
                                sideForTransmitterSpecificGesture,
                                SupportsE2eCommunication,
                                ViewModelContext.CurrentSideProvider,
                                EventTransactionManager,
                                Instruments[SupportedSide],
                                GetFunctionViewModel,
                                ProFit.Controls.General.WPF.InputTracker.InputTracker.Instance);
                    }
                }

                BinauralGestureViewModel gesture = new BinauralGestureViewModel(gestureKey, gestureViewModels.Left, gestureViewModels.Right);
                Gestures.Add(gesture);
            }

            // Functions are built from the finished Gestures with animation on; PopulateGestures
            // then sees both gestures and functions.
            SetupUserControlFunctions(true);
            _selectionManager.PopulateGestures();
            OnPropertyChanged(nameof(Gestures));
            OnPropertyChanged(nameof(LeftGestures));
            OnPropertyChanged(nameof(RightGestures));
            OnPropertyChanged(nameof(DisplayedUserControlFunctions));
            OnPropertyChanged(nameof(IsE2ESupported));
            OnPropertyChanged(nameof(DoesEitherInstrumentHaveAutomaticTelephoneEnvironment));

            // Demo mode needs support from the demo manager and at least one gesture.
            SupportsUserControlDemoMode = FittingDataManager.UserControlDemoManager.SupportsUserControlDemoMode && Gestures.Any();

            // SetInactive checks the same flag to detach these handlers; only SetActive sets it,
            // so attach and detach stay matched.
            if (SupportsUserControlDemoMode)
            {
                FittingDataManager.UserControlDemoManager.IsInDemoModeChanged += UserControlDemoManager_IsInDemoModeChanged;

                foreach (IFittingInstrument fi in SupportedInstruments)
                {
                    fi.LiveDisconnectedModeChanged += FittingInstrument_LiveDisconnectedModeChanged;
                    fi.MarketedHearingAidControllerChanged += FittingInstrument_MarketedHearingAidControllerChanged;
                }

                // Left and right tone and speech indicator groups are created and activated for
                // use during demo mode.
                GlobalIndicatorGroupViewModelFactory factory = new GlobalIndicatorGroupViewModelFactory(ViewModelContext);

                ToneIndicatorGroups = new PairViewModel<IndicatorGroupViewModel>(
                    factory.Create(IndicatorStyleCategory.Tone, FittingSide.Left),
                    factory.Create(IndicatorStyleCategory.Tone, FittingSide.Right));

                SpeechIndicatorGroups = new PairViewModel<IndicatorGroupViewModel>(
                    factory.Create(IndicatorStyleCategory.Speech, FittingSide.Left),
                    factory.Create(IndicatorStyleCategory.Speech, FittingSide.Right));

                ToneIndicatorGroups.ForEach(i => i.IsActive = true);
                SpeechIndicatorGroups.ForEach(i => i.IsActive = true);
            }

            OnPropertyChanged(nameof(SupportsUserControlDemoMode));

            base.SetActive();
        }

        /// <summary>
        /// Mirrors SetActive. It detaches the same handlers and disposes the selection manager and
        /// the gesture view models, then clears Gestures and the functions so the next SetActive
        /// rebuilds them from scratch.
        /// </summary>
        protected override void SetInactive()
        {
            if (_leftAutophoneE2EAdjustment != null)
            {
                _leftAutophoneE2EAdjustment.PositionChanged -= AdjustmentChanged;
                _leftAutophoneE2EAdjustment.EnabledChanged -= AdjustmentChanged;
            }

            if (_rightAutophoneE2EAdjustment != null)
            {
                _rightAutophoneE2EAdjustment.PositionChanged -= AdjustmentChanged;
                _rightAutophoneE2EAdjustment.EnabledChanged -= AdjustmentChanged;
            }

            if (_leftT2Adjustment != null)
            {
                _leftT2Adjustment.PositionChanged -= AdjustmentChanged;
                _leftT2Adjustment.EnabledChanged -= AdjustmentChanged;
            }

            if (_rightT2Adjustment != null)
            {
                _rightT2Adjustment.PositionChanged -= AdjustmentChanged;
                _rightT2Adjustment.EnabledChanged -= AdjustmentChanged;
            }

            // Uses the features stored at activation, so the handlers are removed from the same
            // tap adjustments they were added to.
            _userControlFeatures.Where(uc => uc.Gestures.ContainsKey(UserControlGesture.GestureTap))
                .Select(uc => uc.Gestures[UserControlGesture.GestureTap]).ForEach(tap =>
                {
                    tap.PositionChanged -= AdjustmentChanged;
                });

            UndoManager.UndoStackChanged -= UndoManager_UndoStackChanged;
            _selectionManager.Dispose();
            ViewModelContext.WirelessFeatureStateProvider.ScifStateChanged -= WirelessFeatureStateProvider_ScifStateChanged;

            // The monaural GestureViewModels are disposed before their binaural wrappers; the cast
            // skips DummyGestureViewModel entries.
            foreach (var gestureViewModel in Gestures)
            {
                (gestureViewModel.MonauralGestureViewModels.Left as GestureViewModel)?.Dispose();
                (gestureViewModel.MonauralGestureViewModels.Right as GestureViewModel)?.Dispose();
            }

            foreach (var gestureViewModel in Gestures)
            {
                gestureViewModel.Dispose();
            }

            Gestures.Clear();
            _userControlFunctions.Clear();

            // The indicator groups are deactivated but kept, and SetActive replaces them on the
            // next activation.
            if (SupportsUserControlDemoMode)
            {
                FittingDataManager.UserControlDemoManager.IsInDemoModeChanged -= UserControlDemoManager_IsInDemoModeChanged;

                foreach (IFittingInstrument fi in SupportedInstruments)
                {
                    fi.LiveDisconnectedModeChanged -= FittingInstrument_LiveDisconnectedModeChanged;
                    fi.MarketedHearingAidControllerChanged -= FittingInstrument_MarketedHearingAidControllerChanged;
                }

                ToneIndicatorGroups.ForEach(i => i.IsActive = false);
                SpeechIndicatorGroups.ForEach(i => i.IsActive = false);
            }

            OnPropertyChanged(nameof(Gestures));
            OnPropertyChanged(nameof(LeftGestures));
            OnPropertyChanged(nameof(RightGestures));
            OnPropertyChanged(nameof(DisplayedUserControlFunctions));
            OnPropertyChanged(nameof(IsE2ESupported));
            OnPropertyChanged(nameof(DoesEitherInstrumentHaveAutomaticTelephoneEnvironment));

            base.SetInactive();
        }

        /// <summary>
        /// Any position or enabled change on a captured adjustment, or any tap sensitivity position
        /// change, triggers a full rebuild of the adjustment view models.
        /// </summary>
        private void AdjustmentChanged(object sender, EventArgs args)
        {
            RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Raises the warnings before the navigations because the warnings getter is what assigns
        /// MicrophoneOffT2Navigations.
        /// </summary>
        private void UndoManager_UndoStackChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(RightMicrophoneMutedForAnyMemory));
            OnPropertyChanged(nameof(LeftMicrophoneMutedForAnyMemory));
            OnPropertyChanged(nameof(MicrophoneOffT2MemorySpecificWarnings));
            OnPropertyChanged(nameof(MicrophoneOffT2Navigations));
        }

        /// <summary>
        /// Only HA2PhoneControl functions re-evaluate their enabled state when the wireless feature
        /// state changes.
        /// </summary>
        private void WirelessFeatureStateProvider_ScifStateChanged(object sender, EventArgs e)
        {
            _selectionManager.Functions.Where(function => function.FunctionType == UserControlFunctionType.HA2PhoneControl).ForEach(function => function.RefreshIsEnabled());
        }

        #region Internal Properties

        /// <summary>
        /// Supported means the left adjustment exists. Enabled additionally needs that adjustment
        /// enabled and CurrentSide to include left. Checked reflects its IsSelected.
        /// </summary>
        public bool LeftE2EAutophoneSupported => _atrAdjustmentVM?.LeftAdjustment != null;

        public bool LeftE2EAutophoneEnabled => _atrAdjustmentVM?.LeftAdjustment != null && _atrAdjustmentVM.LeftAdjustment.IsEnabled && CurrentSide.IsSideIncluded(FittingSide.Left);

        /// <summary>
        /// The setter ignores writes when no left adjustment exists and then raises no
        /// notification.
        /// </summary>
        public bool LeftE2EAutophoneChecked
        {
            get { return _atrAdjustmentVM?.LeftAdjustment != null && _atrAdjustmentVM.LeftAdjustment.IsSelected; }
            set
            {
                if (_atrAdjustmentVM?.LeftAdjustment != null)
                {
                    _atrAdjustmentVM.LeftAdjustment.IsSelected = value;
                    OnPropertyChanged(nameof(LeftE2EAutophoneChecked));
                }
            }
        }

        /// <summary>
        /// True only when at least one side is not enabled and some supported gesture function is a
        /// memory change. Example: right disabled and a gesture offers a memory change gives true;
        /// both sides enabled gives false whatever the functions.
        /// </summary>
        public bool E2EAutophoneControlledByMemoryFunction
        {
            get
            {
                if (!RightE2EAutophoneEnabled || !LeftE2EAutophoneEnabled)
                {
                    return GetUserControlFunctions().Any(x => x.IsMemoryChange());
                }
                else
                {
                    return false;
                }
            }
        }

        public bool EitherE2EAutophoneSupported => RightE2EAutophoneSupported || LeftE2EAutophoneSupported;

        public bool RightE2EAutophoneSupported => _atrAdjustmentVM?.RightAdjustment != null;

        public bool RightE2EAutophoneEnabled => _atrAdjustmentVM?.RightAdjustment != null && _atrAdjustmentVM.RightAdjustment.IsEnabled && CurrentSide.IsSideIncluded(FittingSide.Right);

        public bool RightE2EAutophoneChecked
        {
            get { return _atrAdjustmentVM?.RightAdjustment != null && _atrAdjustmentVM.RightAdjustment.IsSelected; }
            set
            {
                if (_atrAdjustmentVM?.RightAdjustment != null)
                {
                    _atrAdjustmentVM.RightAdjustment.IsSelected = value;
                    OnPropertyChanged(nameof(RightE2EAutophoneChecked));
                }
            }
        }

        /// <summary>
        /// Drives visibility of the extra section: true when either side has an E2E autophone or a
        /// T2 adjustment.
        /// </summary>
        public bool AdditionalUserControlsSupported => EitherE2EAutophoneSupported || EitherT2Supported;

        public bool EitherT2Supported => RightT2Supported || LeftT2Supported;

        /// <summary>
        /// Only the first feature in the pair is consulted, and the field is assigned in SetActive,
        /// so it must not be read before activation.
        /// </summary>
        public T2RemoteControlType SupportedT2RemoteType => _userControlFeatures.FirstOrDefault().SupportedT2RemoteType;

        /// <summary>
        /// None yields null, the two known types yield their headers, and any other value throws
        /// from the getter.
        /// </summary>
        public string TouchToneSectionLabel
        {
            get
            {
                return SupportedT2RemoteType switch
                {
                    T2RemoteControlType.None => null,
                    T2RemoteControlType.DualToneMultifrequency => UITranslator.GetString(ProFitStringKeys.DORMEREXWeb_ConfigurationPage_TouchTone_Header),
                    T2RemoteControlType.HighFrequencyToneDetectorRemote => UITranslator.GetString(ProFitStringKeys.DORMEREXWeb_ConfigurationPage_TouchTone_High_Frequency_Header),
                    _ => throw new NotImplementedException($"{nameof(ConfigurationPanelViewModel)}.{nameof(TouchToneSectionLabel)} - Unhandled {nameof(T2RemoteControlType)}: {SupportedT2RemoteType}."),
                };
            }
        }

        /// <summary>
        /// Same mapping as the section label, with the type-specific tooltip text.
        /// </summary>
        public string TouchToneToolTip
        {
            get
            {
                return SupportedT2RemoteType switch
                {
                    T2RemoteControlType.None => null,
                    T2RemoteControlType.DualToneMultifrequency => UITranslator.GetString(ProFitStringKeys.DORMEREXWeb_ConfigurationPage_TouchTone_Tooltip),
                    T2RemoteControlType.HighFrequencyToneDetectorRemote => UITranslator.GetString(ProFitStringKeys.DORMEREXWeb_ConfigurationPage_TouchTone_High_Frequency_NewToolTip),
                    _ => throw new NotImplementedException($"{nameof(ConfigurationPanelViewModel)}.{nameof(TouchToneToolTip)} - Unhandled {nameof(T2RemoteControlType)}: {SupportedT2RemoteType}."),
                };
            }
        }

        /// <summary>
        /// Both flags are false for None, so at most one info tip is shown.
        /// </summary>
        public bool ShowDualToneMultiFrequencyInfoTip => SupportedT2RemoteType == T2RemoteControlType.DualToneMultifrequency;
        public bool ShowHighFrequencyToneDetectionInfoTip => SupportedT2RemoteType == T2RemoteControlType.HighFrequencyToneDetectorRemote;

        /// <summary>
        /// The T2 properties follow the same Supported, Enabled and Checked pattern as the E2E
        /// autophone ones, but read _t2AdjustmentVM.
        /// </summary>
        public bool LeftT2Supported => _t2AdjustmentVM?.LeftAdjustment != null;

        public bool LeftT2Enabled => _t2AdjustmentVM?.LeftAdjustment != null && _t2AdjustmentVM.LeftAdjustment.IsEnabled && CurrentSide.IsSideIncluded(FittingSide.Left);

        public bool LeftT2Checked
        {
            get { return _t2AdjustmentVM?.LeftAdjustment != null && _t2AdjustmentVM.LeftAdjustment.IsSelected; }
            set
            {
                if (_t2AdjustmentVM?.LeftAdjustment != null)
                {
                    _t2AdjustmentVM.LeftAdjustment.IsSelected = value;
                    OnPropertyChanged(nameof(LeftT2Checked));
                }
            }
        }

        public bool RightT2Supported => _t2AdjustmentVM?.RightAdjustment != null;

        public bool RightT2Enabled => _t2AdjustmentVM?.RightAdjustment != null && _t2AdjustmentVM.RightAdjustment.IsEnabled && CurrentSide.IsSideIncluded(FittingSide.Right);

        public bool RightT2Checked
        {
            get { return _t2AdjustmentVM?.RightAdjustment != null && _t2AdjustmentVM.RightAdjustment.IsSelected; }

            set
            {
                if (_t2AdjustmentVM != null && _t2AdjustmentVM.RightAdjustment != null)
                {
                    _t2AdjustmentVM.RightAdjustment.IsSelected = value;
                    OnPropertyChanged(nameof(RightT2Checked));
                }
            }
        }

        /// <summary>
        /// The side being asked about is passed first; the left property swaps the argument order.
        /// </summary>
        public bool RightMicrophoneMutedForAnyMemory => InstrumentAlertWatch.GetMicrophoneMutedForAnyMemory(GetVirtualHearingAid(PRINOZO.Common.ComponentFramework.Data.Side.Right), GetVirtualHearingAid(PRINOZO.Common.ComponentFramework.Data.Side.Left));

        public bool LeftMicrophoneMutedForAnyMemory => InstrumentAlertWatch.GetMicrophoneMutedForAnyMemory(GetVirtualHearingAid(PRINOZO.Common.ComponentFramework.Data.Side.Left), GetVirtualHearingAid(PRINOZO.Common.ComponentFramework.Data.Side.Right));

        /// <summary>
        /// The warning text depends on the T2 type: null for None, and an unhandled type throws.
        /// </summary>
        public string MicrophoneOffT2Warning =>
            SupportedT2RemoteType switch
            {
                T2RemoteControlType.None => null,
                T2RemoteControlType.DualToneMultifrequency => UITranslator.GetString(ProFitStringKeys.DORMEREXProgram_Configuration_MicOffTouchToneWarning),
                T2RemoteControlType.HighFrequencyToneDetectorRemote => UITranslator.GetString(ProFitStringKeys.DORMEREXWeb_ConfigurationPage_TouchTone_NotAvailable_With_Microphones_Off),
                _ => throw new NotImplementedException($"Unhandled {nameof(T2RemoteControlType)}: {SupportedT2RemoteType}."),
            };

        /// <summary>
        /// Besides returning the warnings, this getter rebuilds MicrophoneOffT2Navigations: a
        /// tinnitus link when a memory has a muted mic and tinnitus, then a memories link when one
        /// has a muted mic without it. The navigations are current only after this getter runs.
        /// </summary>
        public List<System.Tuple<FittingSide, string>> MicrophoneOffT2MemorySpecificWarnings
        {
            get
            {
                // The first call is used only for its out flags and its result is discarded; the
                // returned list comes from the second call.
                _ = InstrumentAlertWatch.GetMicrophoneOffT2Info(GetVirtualHearingAid(PRINOZO.Common.ComponentFramework.Data.Side.Right), GetVirtualHearingAid(PRINOZO.Common.ComponentFramework.Data.Side.Left), out bool anyMemoryHasMutedMicAndTinnitus, out bool anyMemoryHasMutedMicAndNoTinnitus, out T2RemoteControlType requestedT2Type);

                var microphoneOffT2Navigations = new List<System.Tuple<ICommand, string, bool>>();
                if (anyMemoryHasMutedMicAndTinnitus)
                {
                    microphoneOffT2Navigations.Add(new System.Tuple<ICommand, string, bool>(NavigateToTinnitusCommand, UITranslator.GetString(ProFitStringKeys.DORMEREXWeb_ConfigurationPage_MicrophoneMutedCrosReasonText_TinnitusMemorySpecificLinkText), true));
                }

                if (anyMemoryHasMutedMicAndNoTinnitus)
                {
                    microphoneOffT2Navigations.Add(new System.Tuple<ICommand, string, bool>(NavigateToMemoriesCommand, UITranslator.GetString(ProFitStringKeys.DORMEREXWeb_ConfigurationPage_MicrophoneMutedCrosReasonText_ProgramMemorySpecificLinkText), true));
                }

                MicrophoneOffT2Navigations = microphoneOffT2Navigations;

                return InstrumentAlertWatch.GetMicrophoneOffT2Info(GetVirtualHearingAid(PRINOZO.Common.ComponentFramework.Data.Side.Right), GetVirtualHearingAid(PRINOZO.Common.ComponentFramework.Data.Side.Left), out anyMemoryHasMutedMicAndTinnitus, out anyMemoryHasMutedMicAndNoTinnitus, out requestedT2Type);
            }
        }

        /// <summary>
        /// Each tuple holds the navigation command, its link text and a flag that is always true
        /// when set above.
        /// </summary>
        public List<Tuple<ICommand, string, bool>> MicrophoneOffT2Navigations { get; private set; }

        /// <summary>
        /// True when either instrument has an environment preset at an automatic environment
        /// position; an instrument without a VirtualHearingAid counts as false.
        /// </summary>
        public bool DoesEitherInstrumentHaveAutomaticTelephoneEnvironment => Instruments.Either(DoesInstrumentHaveAutomaticTelephoneEnvironment);

        private bool DoesInstrumentHaveAutomaticTelephoneEnvironment(IFittingInstrument fittingInstrument, PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            IVirtualHearingAid vha = fittingInstrument.VirtualHearingAid;
            if (vha == null)
            {
                return false;
            }
            return vha.GetComponent<IEnvironmentsFeature>().FeaturePresets.Any(x => x.Environment.Position.IsAutomaticEnvironment);
        }

        public bool IsPrintAvailable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// True when any single side in SupportedSide has tinnitus support.
        /// </summary>
        public bool IsAnyDeviceTinnitus => SupportedSide.GetSingleSideIterator().Any(side => Instruments[side].TinnitusManager.IsTinnitusSupported);

        /// <summary>
        /// Checks right gestures first and falls back to left ones, giving true when any gesture on
        /// either side supports E2E.
        /// </summary>
        public bool IsE2ESupported
        {
            get
            {
                if (!RightGestures.Any(r => r.IsE2ESupported))
                {
                    return LeftGestures.Any(l => l.IsE2ESupported);
                }
                return true;
            }
        }

        public bool DoLeftGesturesExist
        {
            get { return LeftGestures.Any(); }
        }

        /// <summary>
        /// Uses the current fitting instrument and tests for an LE audio accessories component.
        /// </summary>
        public bool SupportsBroadcastFunctionality
        {
            get
            {
                return this.GetACurrentFittingInstrument().VirtualHearingAid.GetComponent<IAccessoriesLEAudioFeature>() != null;
            }
        }

        /// <summary>
        /// Reads the backing list, so it is false before SetActive and after SetInactive.
        /// </summary>
        public bool SupportsAccessoryVolumeFunction
        {
            get
            {
                return _userControlFunctions.Any(x => x.FunctionType == UserControlFunctionType.VolumeControl);
            }
        }

        #endregion

        #region Commands

        public ICommand PrintCommand { get; set; }

        public ICommand UncheckFunctionsCommand { get; private set; }

        public ICommand NavigateToTinnitusCommand { get; private set; }

        public ICommand NavigateToMemoriesCommand { get; private set; }

        public ICommand NavigateToIndicatorsCommand { get; private set; }

        /// <summary>
        /// Deselects every function view model; the command parameter is ignored.
        /// </summary>
        private void ExecuteUncheckFunctions(object param)
        {
            _userControlFunctions.ForEach(f => f.IsSelected = false);
        }

        #endregion Commands

        #region Methods

        /// <summary>
        /// Also raises E2EAutophoneControlledByMemoryFunction because its getter depends on both
        /// Enabled values.
        /// </summary>
        private void RefreshE2EAutophone()
        {
            OnPropertyChanged(nameof(LeftE2EAutophoneChecked));
            OnPropertyChanged(nameof(LeftE2EAutophoneEnabled));
            OnPropertyChanged(nameof(LeftE2EAutophoneSupported));
            OnPropertyChanged(nameof(RightE2EAutophoneChecked));
            OnPropertyChanged(nameof(RightE2EAutophoneEnabled));
            OnPropertyChanged(nameof(RightE2EAutophoneSupported));
            OnPropertyChanged(nameof(E2EAutophoneControlledByMemoryFunction));
        }

        /// <summary>
        /// Raises the per-side T2 and microphone properties, then the warnings before the
        /// navigations, since the warnings getter fills the navigations.
        /// </summary>
        private void RefreshT2()
        {
            OnPropertyChanged(nameof(LeftT2Checked));
            OnPropertyChanged(nameof(LeftT2Enabled));
            OnPropertyChanged(nameof(LeftT2Supported));
            OnPropertyChanged(nameof(LeftMicrophoneMutedForAnyMemory));

            OnPropertyChanged(nameof(RightT2Checked));
            OnPropertyChanged(nameof(RightT2Enabled));
            OnPropertyChanged(nameof(RightT2Supported));
            OnPropertyChanged(nameof(RightMicrophoneMutedForAnyMemory));

            OnPropertyChanged(nameof(MicrophoneOffT2MemorySpecificWarnings));
            OnPropertyChanged(nameof(MicrophoneOffT2Navigations));
        }

        /// <summary>
        /// Refreshes the gestures to show or hide the correct ones based on the current instrument position.  Should be called any time the position changes after initialization.  
        /// </summary>
        public void RefreshGesturesAfterPositionChanged()
        {
            _selectionManager.PopulateGestures();

            // Both sides are concatenated, and the cast skips dummy view models, which have no
            // CanDelete to refresh.
            LeftGestures.Concat(RightGestures).ForEach(g => (g as GestureViewModel)?.RaiseCanDeletePropertyChanged());
        }

        /// <summary>
        /// Returns only the non-transmitter gestures of one side. It has no null checks, so that
        /// side's instrument must have a VirtualHearingAid with the user controls feature.
        /// </summary>
        private List<IGestureAdjustment> GetGestureAdjustments(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            return GetInstrument(side).VirtualHearingAid.GetComponent<IUserControlsFeature>().Gestures.Where(x => !x.Key.IsTransmitterSpecificGesture()).Select(x => x.Value).ToList();
        }

        /// <summary>
        /// The complement of GetGestureAdjustments, holding only transmitter-specific gestures,
        /// with the same precondition.
        /// </summary>
        private List<IGestureAdjustment> GetTransmitterSpecificGestureAdjustments(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            return GetInstrument(side).VirtualHearingAid.GetComponent<IUserControlsFeature>().Gestures.Where(x => x.Key.IsTransmitterSpecificGesture()).Select(x => x.Value).ToList();
        }

        /// <summary>
        /// Gathers the union of functions across all gestures, drops unsupported ones and removes
        /// duplicates; the result is empty when Gestures is empty.
        /// </summary>
        private List<UserControlFunction> GetUserControlFunctions()
        {
            return Gestures.SelectMany(g => g.SupportedFunctions).Where(FunctionIsSupported).Distinct().ToList();
        }

        /// <summary>
        /// Passed to each GestureViewModel as a lookup callback. It returns the first function view
        /// model that contains the function, or null if none does. It also returns null while
        /// gestures are built, since SetupUserControlFunctions runs after them.
        /// </summary>
        public FunctionViewModel GetFunctionViewModel(UserControlFunction function)
        {
            return _userControlFunctions.FirstOrDefault(f => f.Functions.Any(c => c == function));
        }

        /// <summary>
        /// Personal voice assistant functions pass only when the UI configuration supports that
        /// feature; every other function passes.
        /// </summary>
        private bool FunctionIsSupported(UserControlFunction function)
        {
            return !function.IsPersonalVoiceAssistant() || UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.PersonalVoiceAssistant);
        }

        #endregion

        #region Demo Mode Properties

        /// <summary>
        /// Set only in SetActive, and read by SetInactive and CanExecuteDemoMode.
        /// </summary>
        public bool SupportsUserControlDemoMode { get; private set; }

        public bool IsInDemoMode
        {
            get
            {
                return _isInDemoMode;
            }
            set
            {
                SetProperty(ref _isInDemoMode, value, nameof(IsInDemoMode));
            }
        }

        /// <summary>
        /// Mirrors the demo manager's state. On leaving demo mode it releases the UI blocking
        /// context and re-evaluates the command.
        /// </summary>
        private void UserControlDemoManager_IsInDemoModeChanged(object sender, EventArgs e)
        {
            IsInDemoMode = (sender as UserControlDemoManager).IsInDemoMode;
            if (!IsInDemoMode)
            {
                demoModeUIBlockingContext?.Dispose();
                demoModeUIBlockingContext = null;
                StartStopDemoModeCommand.FireCanExecuteChanged();
            }
        }

        public AsyncDelegateCommand StartStopDemoModeCommand
        {
            get
            {
                return _startStopDemoModeCommand;
            }
            set
            {
                SetProperty(ref _startStopDemoModeCommand, value, nameof(StartStopDemoModeCommand));
            }
        }

        /// <summary>
        /// Needs demo support and every supported instrument able to talk to a live device; All
        /// returns true for an empty instrument set.
        /// </summary>
        private bool CanExecuteDemoMode(object arg)
        {
            if (SupportsUserControlDemoMode && SupportedInstruments.All(fi => fi.CanCommunicateWithLiveInstrument))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The parameter picks the action: null toggles, true only starts and false only stops.
        /// Example: already in demo mode with true runs neither branch and only refreshes
        /// CanExecute. Starting blocks the UI before entry, releases the block at once if entry did
        /// not take effect, and otherwise keeps it until the change handler sees demo mode end.
        /// </summary>
        private async Task ExecuteStartStopDemoMode(object arg)
        {
            if (IsInDemoMode && arg as bool? != true)
            {
                DataTracking.TrackData.UserControlsStopDemoModeClicked();
                await FittingDataManager.UserControlDemoManager.LeaveUserControlDemoModeAsync();
            }
            else if (!IsInDemoMode && arg as bool? != false)
            {
                DataTracking.TrackData.UserControlsStartDemoModeClicked();
                demoModeUIBlockingContext = ViewModelContext.NavigationServices.AcquireUIBlockingContext(UIActionCategory.CommonIndicatorControl, null);
                await FittingDataManager.UserControlDemoManager.EnterUserControlDemoModeAsync();

                if (!IsInDemoMode)
                {
                    demoModeUIBlockingContext.Dispose();
                    demoModeUIBlockingContext = null;
                }
            }

            StartStopDemoModeCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// Re-queries CanExecuteDemoMode when an instrument's live-disconnected mode changes.
        /// </summary>
        private void FittingInstrument_LiveDisconnectedModeChanged(object sender, LiveDisconnectedModeChangedEventArgs e)
        {
            StartStopDemoModeCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// Re-queries CanExecuteDemoMode when an instrument's controller changes.
        /// </summary>
        private void FittingInstrument_MarketedHearingAidControllerChanged(object sender, EventArgs e)
        {
            StartStopDemoModeCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// Set only by SetActive when demo mode is supported, and null otherwise.
        /// </summary>
        public PairViewModel<IndicatorGroupViewModel> ToneIndicatorGroups
        {
            get { return _toneIndicatorGroups; }
            private set { SetProperty(ref _toneIndicatorGroups, value); }
        }

        public PairViewModel<IndicatorGroupViewModel> SpeechIndicatorGroups
        {
            get { return _speechIndicatorGroups; }
            private set { SetProperty(ref _speechIndicatorGroups, value); }
        }
        #endregion Demo Mode Properties
    }
}
