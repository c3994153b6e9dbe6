/*
 * Connects one gesture slot on one side to its device gesture adjustment. SelectedFunction and the
 * adjustment's Position are kept equal in both directions: user actions (sub-option pick, drop,
 * clear) write the adjustment, and its PositionChanged event updates the view model.
 * UserControlSelectionManager is the shared state that links this gesture to its other-side twin
 * and its paired gesture, and the drag, drop and clear logic uses it to move or clear functions on
 * those counterparts. Changes made by the user run inside event transactions, which get
 * before/after session notes and undo text. Dispose must be called to detach the event handlers
 * the constructor attaches and to release the input tracking scope.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Controls.General.WPF.DragAndDrop;
using ProFit.Controls.General.WPF.InputTracker;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection
{
    public class GestureViewModel : PropertyChangedViewModel, IDisposable, IDropTarget, IDragSource, IGestureViewModel
    {
        /// <summary>
        /// The device setting this view model mirrors. Its Position is the assigned function, and
        /// its PositionMap decides which functions this gesture can take, through
        /// SupportsAnyFunction, EnabledFunctions and IsMoreThanOneFunctionAvailable.
        /// </summary>
        private readonly IGestureAdjustment _gestureAdjustment;
        private readonly ICurrentSideProvider _currentSideProvider;
        private readonly IEventTransactionManager _eventTransactionManager;
        /// <summary>
        /// Holds the clone made by the SelectedFunctionViewModel setter. CancelSelection writes it
        /// directly, so the setter's sub-option rebuild is skipped.
        /// </summary>
        private FunctionViewModel _selectedFunctionViewModel = null;
        /// <summary>
        /// One-shot callback. Drop sets it, and ExecuteSelectFunction reads and clears it right
        /// after the manager assigns a function.
        /// </summary>
        private Action<UserControlFunction> _onAssignComplete = null;
        /// <summary>
        /// True only while ExecuteSelectFunction runs. ClearSelectedFunction returns at once while
        /// it is set, so a clear that reaches this instance during an assignment cannot undo that
        /// assignment.
        /// </summary>
        private bool _isFunctionBeingAssigned = false;
        readonly IFittingInstrument _instrument;
        /// <summary>
        /// Maps a function to the palette FunctionViewModel that contains it. CancelSelection and
        /// GestureAdjustment_PositionChanged use it to rebuild SelectedFunctionViewModel from a
        /// bare function.
        /// </summary>
        readonly Func<UserControlFunction, FunctionViewModel> _getFunctionViewModelForThisFunction;
        private readonly IInputTracker _inputTracker;
        /// <summary>
        /// Acquired in the constructor and disposed in Dispose, so it lasts for the lifetime of
        /// this view model.
        /// </summary>
        private readonly IDisposable _inputTrackingScope;
        private readonly GeneralTabUserPreferencesFacade _generalTabUserPreferences;
        /// <summary>
        /// Either of these two can be null. Session notes are only written when a value is a
        /// BeforeAfterSessionNotesAdjustmentDetails.
        /// </summary>
        readonly SessionNotesAdjustmentDetails _gestureSessionNotesDetails;
        readonly SessionNotesAdjustmentDetails _gestureE2ESessionNotesDetails;
        private DropTargetState _dropTargetState;
        private UserControlFunction _selectedFunction;
        private ObservableCollection<UserControlSubFunctionViewModel> _subOptions;
        private UserControlSubFunctionViewModel _selectedSubFunction;
        private bool _areSubOptionsExpanded;
        private bool _isDragOver;
        private ICommand _showInfoPopupCommand;
        private bool _showInfoPopup;
        private string _infoPopupText;
        /// <summary>
        /// Set when an extended press activates this gesture in demo mode and cleared on release.
        /// While it is set, the timer tick leaves IsActivated true.
        /// </summary>
        private bool _extendedPressStillHeld;
        private bool _isActivated;
        private bool _isActivatedViaEarToEar;
        /// <summary>
        /// These gestures pass IsGestureDraggable even when the current fitting side does not
        /// include this Side.
        /// </summary>
        private readonly HashSet<UserControlGesture> _supportedTransmitterGestures = new()
        {
            UserControlGesture.GestureShortPressTransmitter,
            UserControlGesture.GestureExtendedPressTransmitter
        };

        /// <summary>
        /// Maps the ear-to-ear Position flag to note text: true gives the On text and false gives
        /// the Independent text. The IsE2ESelected setter reads this localized map for noteBefore
        /// and the normalized map below for noteAfter.
        /// </summary>
        private readonly Dictionary<bool, string> _localizedE2EPositionStringMap = new()
        {
            { true, UITranslator.GetString(ProFitStringKeys.Toggle_On) },   
            { false, UITranslator.GetString(ProFitStringKeys.Mode_Independent) }
        };

        private readonly Dictionary<bool, string> _normalizedE2EPositionStringMap = new()
        {
            { true, UITranslator.GetNormalizedString(ProFitStringKeys.Toggle_On) },
            { false, UITranslator.GetNormalizedString(ProFitStringKeys.Mode_Independent) }
        };


        /// <summary>
        /// The assignments must come before the first SelectedFunction write. That setter reads
        /// SelectionManager and CurrentSide (through GetInfoPopupTextForSelectedFunction) and
        /// searches _subOptions, so those fields are set first. Event handlers are attached after
        /// the initial value, so that write raises no adjustment echo.
        /// </summary>
        public GestureViewModel(IGestureAdjustment gestureAdjustment, UserControlSelectionManager selectionManager, Side side, bool isWireless, ICurrentSideProvider currentSideProvider, IEventTransactionManager eventTransactionManager, IFittingInstrument instrument, Func<UserControlFunction, FunctionViewModel> getFunctionViewModelForThisFunction, IInputTracker inputTracker)
        {
            _gestureAdjustment = gestureAdjustment;
            SelectionManager = selectionManager;
            _currentSideProvider = currentSideProvider;
            _eventTransactionManager = eventTransactionManager;
            Side = side;
            IsWireless = isWireless;
            _instrument = instrument;
            _getFunctionViewModelForThisFunction = getFunctionViewModelForThisFunction;
            // inputTracker is the only argument checked for null here. It is needed at once, to
            // acquire the scope.
            _inputTracker = inputTracker.ThrowIfNull(nameof(inputTracker));
            _inputTrackingScope = _inputTracker.AcquireInputTrackingScope();
            _subOptions = new ObservableCollection<UserControlSubFunctionViewModel>();

            // The gesture's string key is used for the translated note labels below.
            var gestureKey = _gestureAdjustment.UserControlGesture.StringKey();
            // The gesture's hash code is used as the session notes SubType, so notes for different
            // gestures stay separate. The E2E details below get the same SubType. Without a note table
            // entry there are no details, and no note (as the uses below test).
            var hashCode = _gestureAdjustment.UserControlGesture.GetHashCode();
            var localizedAndNormalizedDormerex2String = NGTranslationUtils.GetLocalizedAndNormalizedDormerex2String(gestureKey);
            // A (localized, normalized) tuple. Each half is the gesture name followed by the
            // ear-to-ear coordination label in the same form.
            var localizedAndNormalizedE2EGuestureString = (
                $"{localizedAndNormalizedDormerex2String.LocalizedString} {UITranslator.GetString(ProFitStringKeys.E2E_Coordination_Label)}",
                $"{localizedAndNormalizedDormerex2String.NormalizedString} {UITranslator.GetNormalizedString(ProFitStringKeys.E2E_Coordination_Label)}");
            _gestureSessionNotesDetails = SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
                SessionNotesAdjustment.Gesture,
                localizedAndNormalizedDormerex2String);
            _gestureSessionNotesDetails?.SubType = hashCode;

            _gestureE2ESessionNotesDetails = SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
                SessionNotesAdjustment.GestureE2E,
                localizedAndNormalizedE2EGuestureString);
            _gestureE2ESessionNotesDetails?.SubType = hashCode;

            // All three display preference events go to one handler, which rebuilds SubOptions,
            // because IsSupportedInUserPreferences decides which sub-options are listed.
            _generalTabUserPreferences = new GeneralTabUserPreferencesFacade();
            _generalTabUserPreferences.DisplaySprinklerIncreaseChanged += GeneralTabUserPreferences_GesturePreferencesChanged;
            _generalTabUserPreferences.DisplayLRRLChanged += GeneralTabUserPreferences_GesturePreferencesChanged;
            _generalTabUserPreferences.DisplayDownUpChanged += GeneralTabUserPreferences_GesturePreferencesChanged;

            // The clear command records the user action before clearing. The internal ExecuteClear
            // used by OnDragAborted records its own action instead.
            ClearCommand = new DelegateCommand(ExecuteClearWithDataTracking);
            GestureClickCommand = new DelegateCommand(ExecuteGestureClick);

            // Only the function is copied here. SelectedFunctionViewModel stays unset and
            // SubOptions is still empty, so no sub-function is picked.
            SelectedFunction = gestureAdjustment == null ? UserControlFunction.Disabled : gestureAdjustment.Position;

            if (_gestureAdjustment != null)
            {
                // Keeps SelectedFunction in step when the adjustment changes outside this view
                // model.
                _gestureAdjustment.PositionChanged += GestureAdjustment_PositionChanged;

                if (_gestureAdjustment?.EarToEarAdjustment != null)
                {
                    _gestureAdjustment.EarToEarAdjustment.PositionChanged += E2eAdjustment_PositionChanged;
                    _gestureAdjustment.EarToEarAdjustment.EnabledChanged += E2eAdjustment_EnabledChanged;
                }
            }

            if (SelectionManager != null)
            {
                SelectionManager.SelectionChanged += SelectionManager_SelectionChanged;
            }

            if (_currentSideProvider != null)
            {
                _currentSideProvider.CurrentSideChanged += CurrentSideProvider_CurrentSideChanged;
            }

            // The demo activation handlers and the 1500 ms identification timer only exist when
            // the demo manager supports demo mode. The timer field is created by its initializer,
            // before this constructor body runs.
            if (_instrument.FittingDataManager.UserControlDemoManager.SupportsUserControlDemoMode)
            {
                _visualIdentificationTimer.Tick += OnStopVisualIdentification;
                _visualIdentificationTimer.Interval = TimeSpan.FromMilliseconds(1500);
                _instrument.FittingDataManager.UserControlDemoManager.UserControlActivated +=
                    UserControlDemoManager_UserControlActivated;
                // Only the extended press gesture listens for the release event, since only it
                // keeps the highlight while held.
                if (GestureType == UserControlGesture.GestureExtendedPress)
                {
                    _instrument.FittingDataManager.UserControlDemoManager.ExtendedPressReleased +=
                        UserControlDemoManager_ExtendedPressReleased;
                }
            }
        }

        public ICommand ClearCommand { get; }
        public ICommand GestureClickCommand { get; }

        /// <summary>
        /// Reads SelectedFunctionViewModel.FunctionType directly, so it expects a function view
        /// model to be set when the command runs.
        /// </summary>
        private void ExecuteClearWithDataTracking(object param)
        {
            TrackData.TrackUserControlsAction(_inputTracker.LastInput.ToDataTrackingString(),
                SelectedFunctionViewModel.FunctionType.GetDataTrackingId(), null, GestureType.GetDataTrackingId());
            ExecuteClear();
        }
        
        /// <summary>
        /// Clears this gesture inside one binaural transaction and records what changed on each
        /// side. When sides are synced (wired binaural, or the NFMI power-off/alert case), the
        /// other side's same gesture is cleared first, but only if it holds the same function.
        /// Example: both sides hold function F. The other side is cleared, then this one. Both
        /// sides change from F to Disabled, so both get a note entry.
        /// </summary>
        private void ExecuteClear()
        {
            var eventTransactionContext = new EventTransactionContext(TransactionType.All);
            using (_eventTransactionManager.CreateBinauralEventTransaction(eventTransactionContext))
            {
                var undoText = UITranslator.GetString(ProFitStringKeys.UserControls_Undo);
                // Before values are taken first, so the notes below can compare them with the
                // state after both clears.
                var previousThisFunction = SelectedFunction;
                var previousOtherFunction = SelectionManager.GetGesture(Side.OtherSide(), GestureType)?.SelectedFunction;
                if ((IsWireless == false && CurrentSide == FittingSide.Binaural) || DoesFunctionRequiresSyncForNFMICrosGestures())
                {
                    var match = SelectionManager.GetGesture(Side.GetOtherSide(), GestureType);
                    if ((match as GestureViewModel)?.SelectedFunction == SelectedFunction)
                    {
                        (match as GestureViewModel).ClearSelectedFunction(true);
                    }
                }

                ClearSelectedFunction(true);

                var newThisFunction = SelectedFunction;
                var newOtherFunction = SelectionManager.GetGesture(Side.OtherSide(), GestureType)?.SelectedFunction;

                // For each side whose function changed, noteBefore gets the localized (previous,
                // new) display pair and noteAfter the normalized pair. The subtype list holds that
                // side's gesture hash code, which equals its adjustment's hash. A side with no
                // change gets no entry.
                if (_gestureSessionNotesDetails is BeforeAfterSessionNotesAdjustmentDetails sessionNotesDetails)
                {
                    var noteBefore = new Pair<(string, string)>();
                    var noteAfter = new Pair<(string, string)>();
                    var subTypeByMonaural = new Pair<List<int>>();
                    if (previousThisFunction != newThisFunction)
                    {
                        noteBefore[Side] = (GetDisplayFunctionString(previousThisFunction, false),
                                GetDisplayFunctionString(newThisFunction, false));
                        noteAfter[Side] = (GetDisplayFunctionString(previousThisFunction, true),
                            GetDisplayFunctionString(newThisFunction, true));
                        subTypeByMonaural[Side] = new List<int> { GetHashCode() };
                    }

                    if (previousOtherFunction != newOtherFunction)
                    {
                        noteBefore[Side.GetOtherSide()] = (GetDisplayFunctionString(previousOtherFunction, false),
                                GetDisplayFunctionString(newOtherFunction, false));
                        noteAfter[Side.GetOtherSide()] = (GetDisplayFunctionString(previousOtherFunction, true),
                            GetDisplayFunctionString(newOtherFunction, true));
                        subTypeByMonaural[Side.GetOtherSide()] = new List<int> { SelectionManager.GetGesture(Side.GetOtherSide(), GestureType).GetHashCode() };
                    }

                    // The context is completed inside the using block, before the transaction is
                    // disposed.
                    eventTransactionContext.SessionNotesAdjustmentContext =
                        new BeforeAfterSessionNotesAdjustmentContext(sessionNotesDetails, noteBefore.SupportedSide,
                            subTypeByMonaural, noteBefore, noteAfter);
                    eventTransactionContext.UndoText = undoText;
                }
            }
        }

        /// <summary>
        /// True only when the map lists Disabled and more than one position is enabled. Example:
        /// enabled {Disabled, F} gives 2 &gt; 1, so true. Enabled {Disabled} alone gives false. A
        /// map without Disabled gives false whatever else is enabled. CanDelete and
        /// IsGestureDraggable depend on it.
        /// </summary>
        public bool IsMoreThanOneFunctionAvailable
        { 
            get
            {
                return _gestureAdjustment.PositionMap.OrderedPositions.Contains(UserControlFunction.Disabled) && _gestureAdjustment.PositionMap.GetEnabledPositions().Count() > 1;
            }
        }

        // This method checks if the function requires tracking state for power off controls (RockerOff or ButtonOff) for NFMI Cros on Gestures that could be assigned on the RockerOff or ButtonOff Controls.
        public bool DoesFunctionRequiresSyncForNFMICrosGestures()
        {
            return IsNFMIReceiver && (SelectedFunction.IsPowerOff() || SelectedFunction == UserControlFunction.ManualAlert);
        }

        private void ExecuteGestureClick(object param)
        {
            // Selection is left to the manager, which tracks the selected gesture across all
            // gestures.
            SelectionManager.SelectGesture(this);
        }

        /// <summary>
        /// Assigns a function through the selection manager inside an instrument event transaction,
        /// with a wait cursor shown. The manager may also change the other-side twin. The twin is
        /// looked up once, before the assignment, and read again afterwards, so its before/after
        /// values come from the same object. The finally block clears the assignment flag even if
        /// the assignment throws.
        /// </summary>
        private void ExecuteSelectFunction(UserControlFunction userControlFunction)
        {
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
            {
                _isFunctionBeingAssigned = true;
                try
                {
                    var eventTransactionContext = new EventTransactionContext(TransactionType.All);
                    using (_instrument.CreateEventTransaction(eventTransactionContext))
                    {
                        var undoText = UITranslator.GetString(ProFitStringKeys.UserControls_Undo);
                        var match = SelectionManager.GetGesture(Side.OtherSide(),
                            GestureType);
                        var previousThisFunction = SelectedFunction;
                        var previousOtherFunction = match?.SelectedFunction;

                        SelectionManager.AssignFunctionToGesture(this, userControlFunction);
                        // The field is cleared before the callback is invoked. If the callback
                        // leads back into this method, the callback cannot run a second time.
                        var onAssignComplete = _onAssignComplete;
                        _onAssignComplete = null;
                        onAssignComplete?.Invoke(userControlFunction);

                        var newThisFunction = SelectedFunction;
                        var newOtherFunction = match?.SelectedFunction;

                        // Builds the same per-side before/after notes as ExecuteClear, but only
                        // for sides whose function actually changed.
                        if (_gestureSessionNotesDetails is BeforeAfterSessionNotesAdjustmentDetails sessionNotesDetails)
                        {
                            var noteBefore = new Pair<(string, string)>();
                            var noteAfter = new Pair<(string, string)>();
                            var subTypeByMonaural = new Pair<List<int>>();
                            if (previousThisFunction != newThisFunction)
                            {
                                noteBefore[Side] = (GetDisplayFunctionString(previousThisFunction, false),
                                    GetDisplayFunctionString(newThisFunction, false));
                                noteAfter[Side] = (GetDisplayFunctionString(previousThisFunction, true),
                                    GetDisplayFunctionString(newThisFunction, true));
                                subTypeByMonaural[Side] = new List<int> { GetHashCode() };
                            }

                            if (previousOtherFunction != newOtherFunction)
                            {
                                noteBefore[Side.GetOtherSide()] = (GetDisplayFunctionString(previousOtherFunction, false),
                                        GetDisplayFunctionString(newOtherFunction, false));
                                noteAfter[Side.GetOtherSide()] = (GetDisplayFunctionString(previousOtherFunction, true),
                                    GetDisplayFunctionString(newOtherFunction, true));
                                subTypeByMonaural[Side.GetOtherSide()] = new List<int>
                                {
                                    SelectionManager.GetGesture(Side.GetOtherSide(), GestureType).GetHashCode()
                                };
                            }

                            eventTransactionContext.SessionNotesAdjustmentContext =
                                new BeforeAfterSessionNotesAdjustmentContext(sessionNotesDetails, noteBefore.SupportedSide,
                                    subTypeByMonaural, noteBefore, noteAfter);
                            eventTransactionContext.UndoText = undoText;
                        }
                    }
                }
                finally
                {
                    _isFunctionBeingAssigned = false;
                }
            }
        }

        /// <summary>
        /// Setting the property to null clears sub-options and repopulates gestures. The view model
        /// is then restored for a still-assigned function by writing the field only, so no
        /// sub-option list is rebuilt and no change notification is raised for the restored value.
        /// </summary>
        public void CancelSelection()
        {
            SelectedFunctionViewModel = null;

            if (SelectedFunction != UserControlFunction.Disabled)
            {
                _selectedFunctionViewModel = _getFunctionViewModelForThisFunction(SelectedFunction);
            }
        }

        /// <summary>
        /// True when at least one of the given functions has an enabled position item in this
        /// gesture's map. An empty sequence gives false.
        /// </summary>
        private bool SupportsAnyFunction(IEnumerable<UserControlFunction> innerFunctions)
        {
            return innerFunctions.Any(wf => _gestureAdjustment.PositionMap.TryGetPositionItem(wf, out var pi) && pi.Enabled);
        }

        /// <summary>
        /// With nothing selected in the palette the state returns to Default. Otherwise it is
        /// Allowed only when this gesture can take one of the functions and is draggable.
        /// </summary>
        public void UpdateCurrentDropState(IEnumerable<UserControlFunction> functionsBeingDragged, bool isSelected)
        {
            if (!isSelected)
            {
                DropTargetState = DropTargetState.Default;
            }
            else
            {
                DropTargetState = SupportsAnyFunction(functionsBeingDragged) && IsGestureDraggable()
                    ? DropTargetState.Allowed
                    : DropTargetState.NotAllowed;
            }

            OnPropertyChanged(nameof(IsAnyFunctionSelected));
        }

        /// <summary>
        /// Draggable needs a real choice of functions, and either the current fitting side includes
        /// this Side or the gesture is one of the transmitter gestures.
        /// </summary>
        public bool IsGestureDraggable()
        {
            return IsMoreThanOneFunctionAvailable && (CurrentSide.IsSideIncluded(Side) || _supportedTransmitterGestures.Contains(_gestureAdjustment.UserControlGesture));
        }

        public void ResetCurrentDropState()
        {
            DropTargetState = DropTargetState.Default;
        }

        /// <summary>
        /// Re-raises the change without a new value, so bindings re-evaluate DropTargetState after
        /// the manager's state changes.
        /// </summary>
        public void RefreshCurrentDropTargetState()
        {
            OnPropertyChanged(nameof(DropTargetState));
        }

        /// <summary>
        /// Rebuilds SubOptions from the functions of the view model that this gesture's map has
        /// enabled. With a single enabled function, that function is assigned at once when it
        /// differs from the current one, and no list is shown. With several, the list is shown, and
        /// the user's pick goes through SelectedSubFunction.
        /// </summary>
        private void AssignSubOptions(FunctionViewModel functionViewModel)
        {
            SubOptions.Clear();

            var functionItems = functionViewModel.Functions.Where(f => _gestureAdjustment.PositionMap.TryGetPositionItem(f, out var positionItem) && positionItem.Enabled);

            if (functionItems.Count() <= 1)
            {
                if (functionItems.First() != SelectedFunction)
                {
                    ExecuteSelectFunction(functionItems.First());
                }
            }
            else
            {
                foreach (var innerFunction in functionItems)
                {
                    var subOption = new UserControlSubFunctionViewModel(innerFunction, Side, GestureType, Name);
                    // Functions hidden by user preferences are still listed when they are the
                    // current assignment, so the current choice stays visible.
                    if (subOption.IsSupportedInUserPreferences || (functionViewModel.Functions.Contains(SelectedFunction) && subOption.Function == SelectedFunction))
                    {
                        SubOptions.Add(subOption);
                    }
                }

                // When called from the SelectedFunctionViewModel setter, the argument is the
                // field's own clone. If it already holds the current function, that sub-option is
                // selected. Otherwise the list is opened so the user must choose.
                if (functionViewModel == SelectedFunctionViewModel && functionViewModel.Functions.Contains(SelectedFunction))
                {
                    SelectedSubFunction = SubOptions.FirstOrDefault(x => x.Function == SelectedFunction);
                }
                else
                {
                    // Queued on the UI dispatcher, so the expansion happens after the current call
                    // and its property notifications finish.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => { AreSubOptionsExpanded = true; }));
                }
            }
            OnPropertyChanged(nameof(HasSubOptions));
        }

        /// <summary>
        /// Clears the list and the sub-function, and raises the related notifications. The manager
        /// then repopulates its gestures.
        /// </summary>
        private void ClearSubOptions()
        {
            SubOptions.Clear();
            SelectedSubFunction = null;
            OnPropertyChanged(nameof(HasSubOptions));
            OnPropertyChanged(nameof(CanDelete));
            SelectionManager.PopulateGestures();
        }

        /// <summary>
        /// Resets this gesture to Disabled. It acts when either the adjustment or the view model
        /// still holds a function, so it also repairs a mismatch between them. updateAdjustment
        /// false is used when the adjustment already changed and only the view must follow.
        /// </summary>
        public void ClearSelectedFunction(bool updateAdjustment)
        {
            if (_isFunctionBeingAssigned)
            {
                return;
            }

            if (_gestureAdjustment.Position != UserControlFunction.Disabled || !SelectedFunction.IsDisabled())
            {
                // SelectedFunction is set before the adjustment is written. The PositionChanged
                // event that follows then finds the values equal and does nothing more.
                SelectedFunction = UserControlFunction.Disabled;

                if (updateAdjustment)
                {
                    ApplicationCursorManager.SetCursor(CursorType.Wait);
                    // The adjustment is enabled before Disabled is written to its Position.
                    _gestureAdjustment.Enabled = true;
                    _gestureAdjustment.Position = UserControlFunction.Disabled;
                    ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
                }

                RefreshFunctionProperties();
                ResetCurrentDropState();
                RaiseCanDeletePropertyChanged();
                // Other gestures are told through the manager, since CanDelete and drop states
                // depend on the overall selection.
                SelectionManager.RaiseSelectionChangedEvent();
            }
        }

        /// <summary>
        /// Sets the function without creating a function view model. The adjustment is written only
        /// when asked and only when it differs, which avoids a redundant device write and
        /// PositionChanged round trip.
        /// </summary>
        public void SetSelectedFunction(UserControlFunction function, bool updateAdjustment)
        {
            SelectedFunction = function;

            if (updateAdjustment && _gestureAdjustment.Position != SelectedFunction)
            {
                _gestureAdjustment.Enabled = true;
                _gestureAdjustment.Position = SelectedFunction;
            }
            RefreshFunctionProperties();
        }

        /// <summary>
        /// Raises every property that is derived from the selected function and the adjustment
        /// state.
        /// </summary>
        private void RefreshFunctionProperties()
        {
            OnPropertyChanged(nameof(SelectedFunction));
            OnPropertyChanged(nameof(SelectedFunctionName));
            OnPropertyChanged(nameof(HasFunction));
            OnPropertyChanged(nameof(CanDelete));
            OnPropertyChanged(nameof(IsE2EEnabled));
            OnPropertyChanged(nameof(IsE2ESelected));
        }

        public void RaiseCanDeletePropertyChanged()
        {
            OnPropertyChanged(nameof(CanDelete));
        }

        /// <summary>
        /// Ear-to-ear can be toggled only when the E2E adjustment exists and is enabled, the
        /// gesture adjustment is enabled, and the function type is neither RightRaiseLeftLower nor
        /// NA. It reads the field, so it agrees with SelectedFunction at all times.
        /// </summary>
        public bool IsE2EEnabled 
        {
            get 
            {
                var functionType = _selectedFunction.GetFunctionType();
                return (_gestureAdjustment?.EarToEarAdjustment?.Enabled ?? false) && _gestureAdjustment.Enabled && functionType != FunctionType.RightRaiseLeftLower && functionType != FunctionType.NA;
            }
        }

        /// <summary>
        /// The getter reports false when there is no ear-to-ear adjustment. The setter reads
        /// EarToEarAdjustment directly, so it expects IsE2ESupported to be true.
        /// </summary>
        public bool IsE2ESelected
        {
            get
            {
                return _gestureAdjustment.EarToEarAdjustment != null && _gestureAdjustment.EarToEarAdjustment.Position;
            }
            set
            {
                // Writing the same value does nothing, so no empty transaction or note is made.
                if (value != _gestureAdjustment.EarToEarAdjustment.Position)
                {
                    var eventTransactionContext = new EventTransactionContext(TransactionType.All){ UndoText = UITranslator.GetString(ProFitStringKeys.UserControls_Undo) };
                    // A monaural transaction on the instrument's side, since ear-to-ear is set on
                    // this device only. The undo text is set whether or not a note is made.
                    using (_eventTransactionManager.CreateMonauralEventTransaction(eventTransactionContext, _instrument.Side))
                    {
                        try
                        {
                            var prevValue = _gestureAdjustment.EarToEarAdjustment.Position;
                            _gestureAdjustment.EarToEarAdjustment.Position = value;

                            if (_gestureE2ESessionNotesDetails is BeforeAfterSessionNotesAdjustmentDetails sessionNotesDetails)
                            {
                                var noteBefore = new Pair<(string, string)>();
                                var noteAfter = new Pair<(string, string)>();
                                var subTypeByMonaural = new Pair<List<int>>();
                                // Example: turning on records (Independent text, On text) in
                                // noteBefore and the normalized pair in noteAfter. The subtype is
                                // the ear-to-ear adjustment's hash code.
                                noteBefore[Side] = (_localizedE2EPositionStringMap[prevValue],
                                    _localizedE2EPositionStringMap[value]);
                                noteAfter[Side] = (_normalizedE2EPositionStringMap[prevValue],
                                    _normalizedE2EPositionStringMap[value]);
                                subTypeByMonaural[Side] = new List<int> { _gestureAdjustment.EarToEarAdjustment.GetHashCode() };

                                eventTransactionContext.SessionNotesAdjustmentContext =
                                    new BeforeAfterSessionNotesAdjustmentContext(sessionNotesDetails, 
                                        noteBefore.SupportedSide,
                                        subTypeByMonaural, 
                                        noteBefore,
                                        noteAfter);
                            }
                        }
                        finally
                        {
                            // Raised in finally so the binding snaps back to the real Position if
                            // the write throws.
                            OnPropertyChanged(nameof(IsE2ESelected));
                        }
                    }
                }
            }
        }

        public bool IsE2ESupported 
        {
            get
            {
                return _gestureAdjustment.EarToEarAdjustment != null;
            }
        }

        public UserControlSelectionManager SelectionManager { get; }

        /// <summary>
        /// True when anything is selected in the palette or among the gestures.
        /// </summary>
        public bool IsAnyFunctionSelected => SelectionManager.IsAnyFunctionSelected || SelectionManager.IsAnyGestureSelected;

        /// <summary>
        /// Returns a new list on each read, built from the map's enabled positions with the
        /// adjustments below.
        /// </summary>
        public List<UserControlFunction> EnabledFunctions => AddTemporarilyDisabledUserControlFunctions(_gestureAdjustment.PositionMap.GetEnabledPositions().ToList());

        /// <summary>
        /// Adds PersonalVoiceAssistant when the fitting configuration's SCIF flag is on and the map
        /// contains it. When tinnitus is not supported, it removes tinnitus level controls other
        /// than the one currently assigned. Example: enabled {A, T1, T2}, where T1 and T2 are
        /// tinnitus controls and T1 is assigned, gives {A, T1}.
        /// </summary>
        private List<UserControlFunction> AddTemporarilyDisabledUserControlFunctions(List<UserControlFunction> enabledPositions)
        {
            if (_instrument.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>()?.IsScifEnabled?.Position == true 
                && _gestureAdjustment.PositionMap.ContainsPosition(UserControlFunction.PersonalVoiceAssistant))
            {
                enabledPositions.Add(UserControlFunction.PersonalVoiceAssistant);
            }
            if (!_instrument.TinnitusManager.IsTinnitusSupported)
            {
                // ToList takes a snapshot first. Removing items from the list while the Where
                // query still enumerates it would throw.
                foreach (UserControlFunction f in enabledPositions
                             .Where(f => f.IsTinnitusLevelControl() && _gestureAdjustment.Position != f)
                             .ToList())
                {
                    enabledPositions.Remove(f);
                }
            }

            return enabledPositions;
        }

        public bool HasFunction
        {
            get { return !SelectedFunction.IsDisabled(); }
        }

        public DropTargetState DropTargetState
        {
            get { return _dropTargetState; }
            private set
            {
                SetProperty(ref _dropTargetState, value, nameof(DropTargetState));
            }
        }

        /// <summary>
        /// The translated gesture name. It is also passed to each sub-option view model.
        /// </summary>
        public string Name
        {
            get { return NGTranslationUtils.GetDormerex2String(_gestureAdjustment.UserControlGesture.StringKey()); }
        }

        public bool IsVisible
        {
            get { return true; }
        }

        public bool IsWireless { get; }

        public FittingSide CurrentSide => _currentSideProvider.CurrentSide;

        public UserControlGesture GestureType => _gestureAdjustment.UserControlGesture;

        /// <summary>
        /// Only a real change has side effects. The info text is recomputed. Disabled drops the
        /// function view model and its sub-options. Any other function selects the matching
        /// sub-option if one is listed. That sub-option already equals SelectedFunction, so its
        /// setter triggers no new assignment.
        /// </summary>
        public UserControlFunction SelectedFunction
        {
            get
            {
                return _selectedFunction;
            }
            set
            {
                if (SetProperty(ref _selectedFunction, value, nameof(SelectedFunction)))
                {
                    InfoPopupText = GetInfoPopupTextForSelectedFunction();
                    if (value == UserControlFunction.Disabled)
                    {
                        SelectedFunctionViewModel = null;
                        return;
                    }

                    var subFunction = _subOptions.FirstOrDefault(sf => sf.Function == value);
                    if (subFunction != null && SelectedSubFunction != subFunction)
                    {
                        SelectedSubFunction = subFunction;
                    }
                }
            }
        }
        /// <summary>
        /// For the right side in binaural fitting, or on an NFMI receiver, the text is left empty
        /// when an other-side twin exists. The twin shows the message instead. Otherwise only
        /// ManualAlert has a message. It reads SelectedFunction after the setter has already stored
        /// the new value.
        /// </summary>
        private string GetInfoPopupTextForSelectedFunction()
        {
            if ((Side == Side.Right && CurrentSide == FittingSide.Binaural) || IsNFMIReceiver)
            {
                var match = SelectionManager.GetGesture(Side.GetOtherSide(), GestureType);
                if (match != null)
                {
                    return string.Empty;
                }
            }

            return (SelectedFunction == UserControlFunction.ManualAlert) ? UITranslator.GetString(ProFitStringKeys.ManualAlertInHAMsg) : string.Empty;
        }

        /// <summary>
        /// Falls back to the None text when no function view model is set.
        /// </summary>
        public string SelectedFunctionName
        {
            get
            {
                return SelectedFunctionViewModel?.Name ?? UITranslator.GetString(ProFitStringKeys.EAGlobalResource_None);
            }
        }

        /// <summary>
        /// Delete is offered only when a function is assigned, no click or drag is in progress, the
        /// gesture is not lit by either activation flag, and another function could take its place.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                return HasFunction && !SelectionManager.IsClickOrDragInProgress() && !IsActivated &&
                       !IsActivatedViaEarToEar && IsMoreThanOneFunctionAvailable;
            }
        }

        /// <summary>
        /// A non-null value is cloned and its sub-options are built. Building them may assign the
        /// function at once, when only one is enabled, or open the list. Null clears the
        /// sub-options. The four notifications are raised either way.
        /// </summary>
        public FunctionViewModel SelectedFunctionViewModel
        {
            get { return _selectedFunctionViewModel; }
            set
            {
                if (value != null)
                {
                    // clone this object to avoid changing a reference on a DataTemplate object
                    _selectedFunctionViewModel = value.Clone() as FunctionViewModel;

                    AssignSubOptions(_selectedFunctionViewModel);
                }
                else
                {
                    _selectedFunctionViewModel = null;
                    ClearSubOptions();
                }
                OnPropertyChanged(nameof(SelectedFunctionViewModel));
                OnPropertyChanged(nameof(SelectedFunctionName));
                OnPropertyChanged(nameof(HasFunction));
                OnPropertyChanged(nameof(CanDelete));
            }
        }

        public bool HasSubOptions => SubOptions?.Any() == true;

        public ObservableCollection<UserControlSubFunctionViewModel> SubOptions
        {
            get { return _subOptions; }
            private set
            {
                SetProperty(ref _subOptions, value, nameof(SubOptions));
            }
        }

        /// <summary>
        /// Storing a sub-function whose function differs from SelectedFunction assigns it to the
        /// device. The previous entry is then removed if user preferences hide it, because it was
        /// only listed while it was the current choice. The change notification is raised on every
        /// write, changed or not.
        /// </summary>
        public UserControlSubFunctionViewModel SelectedSubFunction
        {
            get
            {
                return _selectedSubFunction;
            }
            set
            {
                var prevSelectedSubFunction = _selectedSubFunction;
                _selectedSubFunction = value;
                if (value != null && SelectedFunction != value.Function)
                {
                    ExecuteSelectFunction(value.Function);
                }

                if (prevSelectedSubFunction is { IsSupportedInUserPreferences: false })
                {
                    _subOptions.Remove(prevSelectedSubFunction);
                }

                OnPropertyChanged(nameof(SelectedSubFunction));
            }
        }

        public bool AreSubOptionsExpanded
        {
            get { return _areSubOptionsExpanded; }
            set
            {
                SetProperty(ref _areSubOptionsExpanded, value, nameof(AreSubOptionsExpanded));
            }
        }

        public Side Side { get; }

        /// <summary>
        /// True when the instrument is an NFMI CROS device. This turns on the synced clear and drop
        /// paths for power-off and ManualAlert functions.
        /// </summary>
        public bool IsNFMIReceiver => _instrument.CrosDeviceType == CrosDeviceType.NFMICROS;

        /// <summary>
        /// Detaches every handler the constructor attached, stops the identification timer and
        /// releases the input tracking scope.
        /// </summary>
        public void Dispose()
        {
            if (SelectionManager != null)
            {
                SelectionManager.SelectionChanged -= SelectionManager_SelectionChanged;
            }

            if (_currentSideProvider != null)
            {
                _currentSideProvider.CurrentSideChanged -= CurrentSideProvider_CurrentSideChanged;
            }

            if (_gestureAdjustment != null)
            {
                _gestureAdjustment.PositionChanged -= GestureAdjustment_PositionChanged;

                if (_gestureAdjustment.EarToEarAdjustment != null)
                {
                    _gestureAdjustment.EarToEarAdjustment.PositionChanged -= E2eAdjustment_PositionChanged;
                    _gestureAdjustment.EarToEarAdjustment.EnabledChanged -= E2eAdjustment_EnabledChanged;
                }
            }
            
            if (_instrument.FittingDataManager.UserControlDemoManager.SupportsUserControlDemoMode)
            {
                _instrument.FittingDataManager.UserControlDemoManager.UserControlActivated -=
                    UserControlDemoManager_UserControlActivated;
                _instrument.FittingDataManager.UserControlDemoManager.ExtendedPressReleased -=
                    UserControlDemoManager_ExtendedPressReleased;
                _extendedPressStillHeld = false;
                _visualIdentificationTimer.Tick -= OnStopVisualIdentification;
                _visualIdentificationTimer.Stop();
            }
            
            _generalTabUserPreferences.DisplaySprinklerIncreaseChanged -= GeneralTabUserPreferences_GesturePreferencesChanged;
            _generalTabUserPreferences.DisplayLRRLChanged -= GeneralTabUserPreferences_GesturePreferencesChanged;
            _generalTabUserPreferences.DisplayDownUpChanged -= GeneralTabUserPreferences_GesturePreferencesChanged;
            _inputTrackingScope.Dispose();
        }

        private void E2eAdjustment_EnabledChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsE2EEnabled));
        }

        private void E2eAdjustment_PositionChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsE2ESelected));
        }

        /// <summary>
        /// The selection affects CanDelete, through IsClickOrDragInProgress, and the drop
        /// highlight.
        /// </summary>
        void SelectionManager_SelectionChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(CanDelete));
            OnPropertyChanged(nameof(DropTargetState));
        }

        /// <summary>
        /// The side change alters IsGestureDraggable, so the drop state is recomputed from the
        /// palette item that is selected now.
        /// </summary>
        private void CurrentSideProvider_CurrentSideChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(CurrentSide));

            var dropDatahasFunctions = SelectionManager.Functions.FirstOrDefault(x => x.IsSelected)?.Functions;

            // With no selected palette item, or one with no functions, isSelected is false. The
            // state becomes Default and SupportsAnyFunction is never called with null.
            UpdateCurrentDropState(dropDatahasFunctions, dropDatahasFunctions == null ? false : dropDatahasFunctions.Any());
        }

        /// <summary>
        /// Follows device-side changes. Writes made by this view model set SelectedFunction before
        /// the adjustment, so their echo finds the values equal and is ignored.
        /// </summary>
        private void GestureAdjustment_PositionChanged(object sender, PositionChangedEventArgs<UserControlFunction> e)
        {
            var newPosition = _gestureAdjustment.Position;
            if (newPosition != SelectedFunction)
            {
                if (newPosition.IsDisabled())
                {
                    // Runs the clear synchronously on the UI dispatcher with updateAdjustment
                    // false, because the adjustment already holds Disabled.
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { ClearSelectedFunction(false); });
                }
                else
                {
                    SelectedFunction = newPosition;

                    // The view model is replaced only when one exists and lacks the new function.
                    // With no view model, the null-conditional gives null, which is not equal to
                    // false, so none is created here.
                    if (SelectedFunctionViewModel?.Functions.Contains(newPosition) == false)
                    {
                        SelectedFunctionViewModel = _getFunctionViewModelForThisFunction(newPosition);
                    }
                }

                // The manager is told on every real change, Disabled included.
                SelectionManager.OnGesturePositionChanged(this, newPosition);
            }
        }

        /// <summary>
        /// Only an existing function view model needs its sub-option list rebuilt.
        /// </summary>
        private void GeneralTabUserPreferences_GesturePreferencesChanged()
        {
            if (_selectedFunctionViewModel != null)
            {
                AssignSubOptions(_selectedFunctionViewModel);
            }
        }

        /// <summary>
        /// Drag geometry. Button is this gesture's own element and must be set before
        /// CalculateDragCharacteristics runs. StartPoint and EndPoint are origins in Scope
        /// coordinates.
        /// </summary>
        public FrameworkElement Button { get; set; }
        public FrameworkElement Source { get; set; }
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public FrameworkElement Scope { get; set; }

        /// <summary>
        /// Move is allowed only for a FunctionViewModel whose functions this gesture can take while
        /// it is draggable.
        /// </summary>
        public DragDropEffects GetDropEffects(object dataObject)
        {
            if (dataObject is FunctionViewModel functionDragData && SupportsAnyFunction(functionDragData.Functions) && IsGestureDraggable())
            {
                return DragDropEffects.Move;
            }
            else
            {
                return DragDropEffects.None;
            }
        }

        /// <summary>
        /// Handles a drop. The highlight is reset and geometry is computed for this gesture and its
        /// related gestures. The dropped function view model is then applied, which may assign at
        /// once or open the sub-option list. After the function is assigned, the callback clears
        /// the source gesture, so a drag between gestures moves the function instead of copying it.
        /// </summary>
        public void Drop(object dataObject, FrameworkElement source, FrameworkElement scope)
        {
            CalculateDragCharacteristics(source, scope);
            IsDragOver = false;
            OnPropertyChanged(nameof(IsDragOver));
            SelectionManager.SetDraggedGesture(null);

            if (dataObject is DragDropData dragDropData)
            {
                // Dropping a gesture onto itself does nothing.
                if (dragDropData.SourceGesture == this)
                {
                    return;
                }

                var otherSideGesture = SelectionManager.GetGesture(Side.GetOtherSide(), GestureType) as GestureViewModel;
                var sameSideGesture = SelectionManager.GetGesture(Side, GestureType.GetPairedGesture()) as GestureViewModel;

                if ((IsWireless == false && CurrentSide == FittingSide.Binaural) || DoesFunctionRequiresSyncForNFMICrosGestures())
                {
                    if (otherSideGesture != null)
                    {
                        if (dragDropData.SourceGesture == otherSideGesture)
                        {
                            // In synced mode, a drop from the other-side twin that already holds
                            // this gesture's function would change nothing, so it is ignored.
                            if (otherSideGesture.SelectedFunction == SelectedFunction)
                            {
                                return;
                            }
                        }
                    }
                }

                // Geometry for the twin, the twin's paired gesture and this gesture's paired
                // gesture, so those can animate too.
                if (otherSideGesture != null)
                {
                    otherSideGesture.CalculateDragCharacteristics(source, scope);
                    (SelectionManager.GetGesture(otherSideGesture.Side, otherSideGesture.GestureType.GetPairedGesture()) as GestureViewModel)?.CalculateDragCharacteristics(
                        source, scope);
                }

                //Need to make sure the paired gesture also moves.
                sameSideGesture?.CalculateDragCharacteristics(source, scope);

                // Captured before the assignment, so the callback can tell whether the function
                // really changed.
                var originalFunction = SelectedFunction;
                Action<UserControlFunction> onAssignCompleteVar = sf =>
                {
                    if (originalFunction == sf)
                    {
                        return;
                    }

                    // The captured locals are reused here for the source gesture's own other-side
                    // twin and paired gesture. The outer code has already finished with them.
                    if (dragDropData.SourceGesture != null)
                    {
                        otherSideGesture = SelectionManager.GetGesture(dragDropData.SourceGesture.Side.GetOtherSide(),
                            dragDropData.SourceGesture.GestureType) as GestureViewModel;
                        sameSideGesture = SelectionManager.GetGesture(dragDropData.SourceGesture.Side,
                            dragDropData.SourceGesture.GestureType.GetPairedGesture()) as GestureViewModel;

                        FunctionType functionType = sf.GetFunctionType();
                        // A RightRaiseLeftLower or NA function moved to the source's other-side
                        // twin, or an UpDown or DownUp function moved to the source's paired
                        // gesture, leaves the source as it is.
                        if (functionType == FunctionType.RightRaiseLeftLower || functionType == FunctionType.NA)
                        {
                            if (otherSideGesture == this)
                            {
                                return;
                            }
                        }

                        if (functionType == FunctionType.UpDown || functionType == FunctionType.DownUp)
                        {
                            if (sameSideGesture == this)
                            {
                                return;
                            }
                        }

                        // In synced mode, a drop from the same gesture type on the other side
                        // keeps the source. Otherwise the source's twin is cleared too when it
                        // holds the newly assigned function, which SelectedFunction now returns.
                        if ((IsWireless == false && CurrentSide == FittingSide.Binaural) || DoesFunctionRequiresSyncForNFMICrosGestures())
                        {
                            if (dragDropData.SourceGesture.GestureType == GestureType)
                            {
                                return;
                            }

                            if (otherSideGesture != null)
                            {
                                if (otherSideGesture.SelectedFunction == SelectedFunction)
                                {
                                    otherSideGesture.ClearSelectedFunction(true);
                                }
                            }
                        }

                        dragDropData.SourceGesture.ClearSelectedFunction(true);
                    }
                };

                // When several functions are enabled, the list opens instead of assigning. The
                // callback then waits in the field until a sub-option is picked and
                // ExecuteSelectFunction runs.
                if (dragDropData.DraggedFunction != null)
                {
                    var functionDragData = dragDropData.DraggedFunction;
                    if (functionDragData != null && SupportsAnyFunction(functionDragData.Functions) && IsGestureDraggable())
                    {
                        // The callback is stored before SelectedFunctionViewModel is set, because
                        // that setter can assign the function right away and calls
                        // _onAssignComplete. The field is reset when the callback runs, so it
                        // applies to the first assignment only.
                        _onAssignComplete = onAssignCompleteVar;
                        SelectedFunctionViewModel = functionDragData;
                    }
                }

                TrackData.TrackUserControlsAction("Mouse Drag", dragDropData.DraggedFunction.FunctionType.GetDataTrackingId(), GestureType.GetDataTrackingId(), dragDropData.SourceGesture?.GestureType.GetDataTrackingId());
            }
        }

        /// <summary>
        /// Computes the slide path from the source element's origin to this gesture's Button, both
        /// in Scope coordinates. If a transform throws, the earlier points are kept, but Source and
        /// Scope are always updated.
        /// </summary>
        public void CalculateDragCharacteristics(FrameworkElement source, FrameworkElement scope)
        {
            try
            {
                this.StartPoint = source.TransformToAncestor(scope).Transform(new Point(0, 0));
                this.EndPoint = Button.TransformToAncestor(scope).Transform(new Point(0, 0));
            }
            catch (InvalidOperationException)
            {
                // do nothing because it is not visible on the screen.
            }
            this.Source = source;
            this.Scope = scope;
        }

        /// <summary>
        /// Highlights only for data this gesture could accept, and registers itself with the
        /// manager as the gesture being hovered.
        /// </summary>
        public void OnDragEnter(object dataObject)
        {
            if (dataObject is DragDropData dragDropData 
                && dragDropData.DraggedFunction != null
                && SupportsAnyFunction(dragDropData.DraggedFunction.Functions) 
                && IsGestureDraggable())
            {
                IsDragOver = true;
                SelectionManager.SetDraggedGesture(this);
            }

        }

        /// <summary>
        /// Clears the highlight and the manager's hovered gesture for any data.
        /// </summary>
        public void OnDragLeave(object dataObject)
        {
          IsDragOver = false;
          SelectionManager.SetDraggedGesture(null);
        }

        public bool IsDragOver
        {
            get { return _isDragOver; }
            private set
            {
                SetProperty(ref _isDragOver, value, nameof(IsDragOver));
            }
        }



        /// <summary>
        /// Without an assigned function view model nothing can be dragged. Otherwise the function
        /// view model decides.
        /// </summary>
        public DragDropEffects GetDragEffects(object dataContext)
        {
            if (!HasFunction || null == SelectedFunctionViewModel)
            {
                return DragDropEffects.None;
            }

            return ((IDragSource)SelectedFunctionViewModel).GetDragEffects(dataContext);
        }

        /// <summary>
        /// Drop and OnDragEnter read the SourceGesture and DraggedFunction of this package.
        /// </summary>
        public object GetData(object dataContext)
        {
            return new DragDropData(this, SelectedFunctionViewModel);
        }

        public void OnDragStart(FrameworkElement sourceItem = null)
        {
            SelectedFunctionViewModel.OnDragStart();
        }

        /// <summary>
        /// Slides to the target when the target is a gesture that can take one of these functions,
        /// and shrinks otherwise. The wait cursor is restored in finally.
        /// </summary>
        public DropAnimation OnDragEnd(IDropTarget dropTarget)
        {
            ApplicationCursorManager.SetCursor(CursorType.Wait);
            try
            {
                if (SelectedFunctionViewModel != null)
                {
                    SelectedFunctionViewModel.OnDragEnd(dropTarget);
                    var gestureViewModel = dropTarget as GestureViewModel;
                    if (gestureViewModel?.SupportsAnyFunction(SelectedFunctionViewModel.Functions) == true)
                    {
                        return DropAnimation.SlideToDestinationPoint;
                    }
                }
                return DropAnimation.Shrink;
            }
            finally
            {
                ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
            }
        }

        /// <summary>
        /// Accepts a gesture source or palette item only when this gesture is draggable and has at
        /// least one of the source's functions enabled. A gesture source's
        /// SelectedFunctionViewModel is read directly.
        /// </summary>
        public bool CompatibleWithDragSource(IDragSource dragSource)
        {
            if (IsGestureDraggable())
            {
                var gestureViewModel = dragSource as GestureViewModel;
                if (gestureViewModel != null && SupportsAnyFunction(gestureViewModel.SelectedFunctionViewModel.Functions))
                {
                    return true;
                }
                var functionViewModel = dragSource as FunctionViewModel;
                if (functionViewModel != null && SupportsAnyFunction(functionViewModel.Functions))
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Called when a drag from this gesture is released on no target. The action is tracked,
        /// the function view model is told the drag ended with no target, and the gesture is
        /// cleared with the usual synced-side rules, so dragging a function off a gesture removes
        /// it.
        /// </summary>
        public void OnDragAborted()
        {
            TrackData.TrackUserControlsAction("Mouse Drag", SelectedFunctionViewModel.FunctionType.GetDataTrackingId(), null, GestureType.GetDataTrackingId());
            SelectedFunctionViewModel.OnDragEnd(null);
            ExecuteClear();
        }

        public bool HasTextForInfoPopup => !String.IsNullOrEmpty(InfoPopupText);

        /// <summary>
        /// Created on first read and reused after that.
        /// </summary>
        public ICommand ShowInfoPopupCommand => _showInfoPopupCommand ?? (_showInfoPopupCommand = new DelegateCommand(_ => { ShowInfoPopup = true; }));

        public bool ShowInfoPopup
        {
            get => _showInfoPopup;
            set => SetProperty(ref _showInfoPopup, value, nameof(ShowInfoPopup));
        }

        public string InfoPopupText
        {
            get => _infoPopupText;
            // HasTextForInfoPopup is raised on every write, as it is derived from this text.
            set
            {
                SetProperty(ref _infoPopupText, value, nameof(InfoPopupText));
                OnPropertyChanged(nameof(HasTextForInfoPopup));
            }
        }

        #region Visual Identification

        /// <summary>
        /// The tick ends the highlight unless an extended press is still held. In that case the
        /// release handler ends it. The timer is stopped either way, so each activation gets one
        /// tick.
        /// </summary>
        private void OnStopVisualIdentification(object sender, EventArgs e)
        {
            if (!_extendedPressStillHeld)
            {
                IsActivated = false;

            }

            _visualIdentificationTimer.Stop();
        }

        /// <summary>
        /// Reacts only to this side and gesture. Starting the timer schedules the end of the
        /// highlight. Example: release at 500 ms leaves the tick at 1500 ms to clear it. If the
        /// press is held past 1500 ms, the tick keeps it and the release clears it.
        /// </summary>
        void UserControlDemoManager_UserControlActivated(object sender, GestureEventArgs e)
        {
            if (e.Side == Side && e.Gesture == GestureType)
            {
                if (GestureType == UserControlGesture.GestureExtendedPress)
                {
                    _extendedPressStillHeld = true;
                }
                _visualIdentificationTimer.Start();
                if (!IsActivated)
                {
                    IsActivated = true;
                }
            }
        }

        void UserControlDemoManager_ExtendedPressReleased(object sender, SideEventArgs e)
        {
            // e.Side is passed through ForceMonaural(Side.Right) before the comparison. If the
            // timer has already stopped, the highlight is cleared here. Otherwise the pending tick
            // will clear it.
            if (e.Side.ForceMonaural(Side.Right) == Side && GestureType == UserControlGesture.GestureExtendedPress)
            {
                _extendedPressStillHeld = false;
                if (!_visualIdentificationTimer.IsEnabled)
                {
                    IsActivated = false;
                }
            }
        }

        public bool IsActivated
        {
            get { return _isActivated; }
            set
            {
                // Listeners and CanDelete are notified only on a real change.
                if (SetProperty(ref _isActivated, value, nameof(IsActivated)))
                {
                    IsActivatedChanged?.Invoke(this, EventArgs.Empty);
                    OnPropertyChanged(nameof(CanDelete));

                }
            }
        }

        public bool IsActivatedViaEarToEar
        {
            get { return _isActivatedViaEarToEar; }
            set
            {
                if (SetProperty(ref _isActivatedViaEarToEar, value, nameof(IsActivatedViaEarToEar)))
                {
                    OnPropertyChanged(nameof(CanDelete));

                }
            }
        }

        public event EventHandler IsActivatedChanged;

        #endregion Visual Identification

        /// <summary>
        /// Equals the adjustment's hash. The session note code stores it as each gesture's subtype.
        /// </summary>
        public override int GetHashCode()
        {
            // this hash code is robust enough to make natural candidate keys in a NAMEDEVENT
            return _gestureAdjustment.GetHashCode();
        }

        /// <summary>
        /// Display names depend on the manager's accessory volume and broadcast support flags.
        /// normalized picks the normalized form of the text instead of the localized one.
        /// </summary>
        private string GetDisplayFunctionString(UserControlFunction userControlFunction, bool normalized)
        {
            return userControlFunction.ToUserControlFunctionType().GetDisplayName(
                SelectionManager.SupportsAccessoryVolumeFunction,
                SelectionManager.SupportsBroadcastFunctionality, normalized);
        }

        /// <summary>
        /// Created by the field initializer, which runs before the constructor body. It is only
        /// attached and configured in demo mode.
        /// </summary>
        readonly System.Windows.Threading.DispatcherTimer _visualIdentificationTimer = new System.Windows.Threading.DispatcherTimer();
    }
}
