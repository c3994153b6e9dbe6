/*
 * Drives one response curve on one side's fitting graph. It holds the curve, its limit curves, and
 * the selection, hover and highlight state, and it turns mouse and keyboard gestures into
 * selection requests and position changes on up/down adjustments. Gestures send index lists to the
 * graphical adjustments mediator, and OnSelectedAdjustmentsChanged applies the resulting state,
 * handle flags and limits. A drag runs OnAdjustmentSequenceBegin, then repeated
 * OnAdjustmentChange_* calls on this side and, when binaurally compatible, the other graph's
 * curve, then OnAdjustmentSequenceEnd, which writes the session note and undo text and closes the
 * transaction. Adjustments are found through two delegates that the owner must assign first.
 */
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;
using ProFit.Framework.Components;
using UserPreferencesLogicCore = ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFitStringEnums;
using ProFit.Application.MVC;
using ICurveAdjustmentCallback = ProFit.Application.FittingViews.Graphing.GraphCurveControl.ICurveAdjustmentCallback;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Exported as a non-shared composition part, so each import gets its own instance; it also
    /// serves as the graph control's adjustment callback.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Created via Composition")]
    [Export] [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CurveViewModel : BinauralFittingViewModel, ICurveAdjustmentCallback
    {
        /// <summary>
        /// Resolved once, when the instance is built, from the application controller's current
        /// session; the adjustment sequence methods open their binaural transaction on it.
        /// </summary>
        private readonly FittingDataManager _fittingDataManager = AppController.Instance.SessionController.FittingController.Model.FittingDataManager;
        /// <summary>
        /// Backing field for the lazily fetched ModelingResponseService; stays null until first
        /// use.
        /// </summary>
        private IModelingResponseService _modelingResponseService;
        private IWpfGraphicalAdjustmentsMediatorService _wpfGraphicalAdjustmentsService;
        /// <summary>
        /// One entry per draggable handle; the selected, hovered and weak-selected lists and the
        /// anchor all hold positions in this list, not frequencies.
        /// </summary>
        private List<int> _adjustableFrequencies;
        private Cursor _hoverCursor = Cursors.Arrow;
        private SortedList<int, double> _curve;
        private SortedList<int, double> _curveAutoAccOffsetsExcluded;
        private UserPreferencesLogicCore.GeneralTabUserPreferencesFacade _userPrefs;
        private bool _showingMultiCurve;
        /// <summary>
        /// Starts true so the curve shows until a visibility manager reports otherwise through
        /// SetVisibilityPerVisibilityManager.
        /// </summary>
        private bool _isVisiblePerVisibilityManager = true;
        private bool _alwaysShowHandles;
        private bool _showHandles;
        private bool _showHandlesIfSelected;
        private bool _isWholeCurveHighlighted;
        private bool _isWholeCurveHighlightedTemp;
        /// <summary>
        /// -1 means no handle is marked as playing.
        /// </summary>
        private int _isPlayingIndex = -1;
        private SortedList<int, double> _lowerLimit;
        private SortedList<int, double> _upperLimit;
        private Color _highlightColor = Colors.Transparent;
        private List<FrequencyHighlightRange> _highlightRanges;
        private List<int> _selectedIndices;
        private List<int> _hoveredIndices;
        private List<int> _weakSelectedIndices;
        /// <summary>
        /// Set while dragging by OnAdjustmentChange_MouseOnHandle and cleared at sequence begin;
        /// OnAdjustmentSequenceEnd uses both flags to choose the undo wording.
        /// </summary>
        protected bool DownwardAdjustmentOccurred;
        protected bool UpwardAdjustmentOccurred;
        private IEventTransactionContext _transactionContext;
        private IDisposable _transactionDisposable;
        /// <summary>
        /// Positions of the selected adjustments per side, captured at sequence begin and compared
        /// with the final positions at sequence end.
        /// </summary>
        protected Pair<List<int>> _initialPositions;
        /// <summary>
        /// Anchor index for shift-click ranges and keyboard stepping; -1 means no anchor, which
        /// turns both off.
        /// </summary>
        protected int LastIdxClickedForCalculatingShiftRange = -1;

        [ImportingConstructor]
        public CurveViewModel(IFittingViewModelContext vmContext) : base(vmContext)
        {
        }

        [Import]
        public FittingSide Side { get; set; }

        [Import]
        public IShowingMulticurve ShowingMulticurveService { get; set; }

        [Import]
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }

        /// <summary>
        /// Picks this curve's instrument out of the base class's per-side instruments using Side.
        /// </summary>
        public IFittingInstrument FittingInstrument => Instruments[Side];

        /// <summary>
        /// Fetched from the instrument's virtual hearing aid on first use and then cached; a null
        /// result is not cached, so the lookup runs again on the next access.
        /// </summary>
        protected IModelingResponseService ModelingResponseService =>
            _modelingResponseService ?? (_modelingResponseService =
                FittingInstrument.VirtualHearingAid.GetComponent<IModelingResponseService>());

        public FittingGraphViewModel FittingGraphViewModel { get; internal set; }

        /// <summary>
        /// Must run before the curve is used. It fixes the input level and sets the default
        /// highlight range to span from 1 up to the product bandwidth.
        /// </summary>
        internal void Initialize(CurveInputLevel cil)
        {
            CurveInputLevel = cil;
            var bandwidth = FittingInstrument.ProductBandwidth;
            _highlightRanges = new List<FrequencyHighlightRange> {new FrequencyHighlightRange(1, bandwidth)};
        }

        public CurveInputLevel CurveInputLevel { get; private set; }

        public IWpfGraphicalAdjustmentsMediatorService WpfGraphicalAdjustmentsService
        {
            get => _wpfGraphicalAdjustmentsService;
            // Only a real change raises events. Setting null first pushes an empty selection
            // through OnSelectedAdjustmentsChanged, so that handles, highlights and limit curves
            // drop with the service.
            internal set
            {
                if (_wpfGraphicalAdjustmentsService != value)
                {
                    _wpfGraphicalAdjustmentsService = value;

                    if (value == null)
                        OnSelectedAdjustmentsChanged(true, null, null, null, null, false, false);

                    OnPropertyChanged(nameof(WpfGraphicalAdjustmentsService));
                    OnPropertyChanged(nameof(IsCurveAdjustable));
                }
            }
        }

        public Cursor HoverCursor
        {
            get => _hoverCursor;
            set => SetProperty(ref _hoverCursor, value, nameof(HoverCursor));
        }

        public List<int> AdjustableFrequencies
        {
            get => _adjustableFrequencies;
            internal set
            {
                // IsCurveAdjustable depends on this list, so it is re-announced when the list
                // changes.
                if (SetProperty(ref _adjustableFrequencies, value, nameof(AdjustableFrequencies)))
                    OnPropertyChanged(nameof(IsCurveAdjustable));
            }
        }

        /// <summary>
        /// Adjustable only when both the handle frequencies and the mediator service are present;
        /// either one alone is not enough.
        /// </summary>
        public bool IsCurveAdjustable => _adjustableFrequencies != null && _wpfGraphicalAdjustmentsService != null;

        public SortedList<int, double> Curve
        {
            get => _curve;
            set => SetProperty(ref _curve, value, nameof(Curve));
        }

        public SortedList<int, double> Curve_AutoAccOffsetsExcluded
        {
            get { return _curveAutoAccOffsetsExcluded; }
            set { SetProperty(ref _curveAutoAccOffsetsExcluded, value, nameof(Curve_AutoAccOffsetsExcluded)); }
        }

        /// <summary>
        /// Subscribes to multi-curve changes, then copies the current multi-curve state, because a
        /// change made while inactive raised no event here. The preferences facade is created and
        /// subscribed once for each active period.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();
            ShowingMulticurveService.ShowingMultiCurveChanged += ShowingMulticurve_ShowingMultiCurveChanged;
            ShowingMultiCurve = ShowingMulticurveService.ShowingMultiCurve;
            OnPropertyChanged(nameof(IsVisible));
            if (WpfGraphicalAdjustmentsService != null)
            {
                // Syncs the temporary highlight from the mediator's state for this input level,
                // which may have changed while inactive.
                IsWholeCurveHighlightedTemp = WpfGraphicalAdjustmentsService.IsCurveFullyHighlighted(CurveInputLevel);
            }

            if (_userPrefs == null)
            {
                _userPrefs = new UserPreferencesLogicCore.GeneralTabUserPreferencesFacade();
                _userPrefs.DisplayShadingOnSplGraphChanged += OnDisplayShadingOnSplGraphChanged;
            }
        }

        /// <summary>
        /// Undoes each subscription made in SetActive. Nulling the facade makes
        /// HideAdjustableRegion read false until the next activation.
        /// </summary>
        protected override void SetInactive()
        {
            ShowingMulticurveService.ShowingMultiCurveChanged -= ShowingMulticurve_ShowingMultiCurveChanged;

            if (_userPrefs != null)
            {
                _userPrefs.DisplayShadingOnSplGraphChanged -= OnDisplayShadingOnSplGraphChanged;
                _userPrefs = null;
            }

            base.SetInactive();
        }

        private void OnDisplayShadingOnSplGraphChanged()
        {
            // HideAdjustableRegion reads the shading preference, so bindings must re-read it when
            // the preference changes.
            OnPropertyChanged(nameof(HideAdjustableRegion));
        }

        private void ShowingMulticurve_ShowingMultiCurveChanged(object sender, EventArgs e)
        {
            ShowingMultiCurve = ShowingMulticurveService.ShowingMultiCurve;
        }

        public bool ShowingMultiCurve
        {
            get => _showingMultiCurve;
            set
            {
                // IsVisible is derived from this flag, so it is re-announced too.
                if (SetProperty(ref _showingMultiCurve, value, nameof(ShowingMultiCurve)))
                    OnPropertyChanged(nameof(IsVisible));
            }
        }

        internal void SetVisibilityPerVisibilityManager(bool isVisible)
        {
            _isVisiblePerVisibilityManager = isVisible;
            OnPropertyChanged(nameof(IsVisible));
        }

        /// <summary>
        /// Hidden while the multi-curve view is showing, even when the visibility manager allows
        /// it.
        /// </summary>
        public bool IsVisible => _isVisiblePerVisibilityManager && !ShowingMultiCurve;

        public bool AlwaysShowHandles
        {
            get => _alwaysShowHandles;
            set => SetProperty(ref _alwaysShowHandles, value, nameof(AlwaysShowHandles));
        }

        public bool ShowHandles
        {
            get => _showHandles;
            set => SetProperty(ref _showHandles, value, nameof(ShowHandles));
        }

        public bool ShowHandlesIfSelected
        {
            get => _showHandlesIfSelected;
            set => SetProperty(ref _showHandlesIfSelected, value, nameof(ShowHandlesIfSelected));
        }

        public bool IsWholeCurveHighlighted
        {
            get => _isWholeCurveHighlighted;
            set => SetProperty(ref _isWholeCurveHighlighted, value, nameof(IsWholeCurveHighlighted));
        }
        
        public Color HighlightColor
        {
            get => _highlightColor;
            set => SetProperty(ref _highlightColor, value, nameof(HighlightColor));
        }
        
        public bool IsWholeCurveHighlightedTemp
        {
            get => _isWholeCurveHighlightedTemp;
            set => SetProperty(ref _isWholeCurveHighlightedTemp, value, nameof(IsWholeCurveHighlightedTemp));
        }
        
        public IAudiometerManager AudiometerManager { get; set; }


        public virtual void OnMouseDoubleClickOverHandle(int idx)
        {
        }

        public int IsPlayingIndex
        {
            get => _isPlayingIndex;
            internal set => SetProperty(ref _isPlayingIndex, value, nameof(IsPlayingIndex));
        }

        public SortedList<int, double> LowerLimit
        {
            get => _lowerLimit;
            set => SetProperty(ref _lowerLimit, value, nameof(LowerLimit));
        }

        public SortedList<int, double> UpperLimit
        {
            get => _upperLimit;
            set => SetProperty(ref _upperLimit, value, nameof(UpperLimit));
        }

        public List<FrequencyHighlightRange> HighlightRanges
        {
            get => _highlightRanges;
            set => SetProperty(ref _highlightRanges, value, nameof(HighlightRanges));
        }

        public List<int> SelectedIndices
        {
            get => _selectedIndices;
            // Does not go through SetProperty, so the change event fires even when the same list
            // is assigned again. It also sets the temporary highlight to true for a non-empty
            // selection and false for a null or empty one.
            private set
            {
                _selectedIndices = value;
                var isCurveFullyHighlighted = _selectedIndices != null && _selectedIndices.Count > 0;
                IsWholeCurveHighlightedTemp = isCurveFullyHighlighted;
                OnPropertyChanged(nameof(SelectedIndices));
            }
        }

        public List<int> HoveredIndices
        {
            get => _hoveredIndices;
            private set => SetProperty(ref _hoveredIndices, value, nameof(HoveredIndices));
        }

        public List<int> WeakSelectedIndices
        {
            get => _weakSelectedIndices;
            private set => SetProperty(ref _weakSelectedIndices, value, nameof(WeakSelectedIndices));
        }

        /// <summary>
        /// Applies a full selection snapshot. Indices are stored first because the handle flags and
        /// SetMinMaxRegion read SelectedIndices, and ShowDecrease and ShowIncrease are assigned
        /// before SetMinMaxRegion, which reads them too. Null lists are allowed and mean nothing is
        /// selected.
        /// </summary>
        public void OnSelectedAdjustmentsChanged(bool isFullyHighlightedCurve,
            List<FrequencyHighlightRange> highlightedFreqs, List<int> selectedIndices, List<int> hoveredIndices,
            List<int> weakSelectedIndices, bool showDecrease, bool showIncrease,
            bool onlyShowSelectedHandles = true)
        {
            IsWholeCurveHighlightedTemp = isFullyHighlightedCurve;

            HighlightRanges = highlightedFreqs;
            SelectedIndices = selectedIndices;
            HoveredIndices = hoveredIndices;
            WeakSelectedIndices = weakSelectedIndices;

            // With a selection, onlyShowSelectedHandles true shows handles on the selected points
            // only, and false shows every handle; with no selection both flags are off.
            if (_selectedIndices != null && _selectedIndices.Count > 0)
            {
                ShowHandlesIfSelected = onlyShowSelectedHandles;
                ShowHandles = !onlyShowSelectedHandles;
            }
            else
            {
                ShowHandles = ShowHandlesIfSelected = false;
            }

            // Plain auto-properties that raise no change event; they matter here only as input to
            // the limit computation that follows.
            ShowDecrease = showDecrease;
            ShowIncrease = showIncrease;
            SetMinMaxRegion();

            // in case all selected handles are cleared, reset last clicked index
            if (selectedIndices == null || selectedIndices.Count == 0)
            {
                LastIdxClickedForCalculatingShiftRange = -1;
            }
        }

        public bool ShowIncrease { get; private set; }
        public bool ShowDecrease { get; private set; }

        /// <summary>
        /// True only when the virtual hearing aid exists, has the Meco feature, and that feature
        /// reports dual compression; any missing link gives false.
        /// </summary>
        public bool InstrumentSupportsDualCompression()
        {
            return FittingInstrument.VirtualHearingAid?.GetComponent<IMecoFeature>()?.SupportsDualCompression == true;
        }

        public CurveInputLevel GetCurveInputLevel()
        {
            return CurveInputLevel;
        }

        /// <summary>
        /// Moves a single selection one handle left or right from the anchor, clamped to the list.
        /// For example, with 8 handles and the anchor at 7, rightward stays at 7; with the anchor
        /// at 0, leftward stays at 0. Without an anchor (-1) nothing happens.
        /// </summary>
        public void OnKeyboardSelectNextAdjustment(bool rightward)
        {
            if (_wpfGraphicalAdjustmentsService == null || AdjustableFrequencies == null)
            {
                return;
            }

            if (LastIdxClickedForCalculatingShiftRange != -1)
            {
                var newIdx = LastIdxClickedForCalculatingShiftRange;
                newIdx = newIdx + (rightward ? 1 : -1);
                newIdx = Math.Max(0, newIdx);
                newIdx = Math.Min(AdjustableFrequencies.Count - 1, newIdx);
                var newIds = new List<int> { newIdx };

                LastIdxClickedForCalculatingShiftRange = newIdx;
                WpfGraphicalAdjustmentsService.SetSelectedIndices(CurveInputLevel, newIds, Side);
            }
        }

        /// <summary>
        /// Handles a click on a handle and reports the drag range through the out values. It
        /// returns true with positions only when a plain click leaves the selection in place or is
        /// accepted by the mediator. Shift and ctrl clicks update the selection but leave
        /// selectionChanged false, so they return false with zeros.
        /// </summary>
        public bool OnMouseDownOverHandle(int index, bool shift, bool ctrl, out int curPos,
            out int maxPos, out int minPos)
        {
            // The min/max delegate must be assigned by the owner before any handle click.
            if (GetMinMaxAdjustmentOnCurrentMemory == null)
            {
                throw new InvalidOperationException();
            }

            // Shift and ctrl together are ignored and change nothing.
            if (shift && ctrl)
            {
                minPos = maxPos = curPos = 0;
                return false;
            }

            if (WpfGraphicalAdjustmentsService != null)
            {
                var selectionChanged = false;
                var idxList = SelectedIndices ?? new List<int>();
                // Mirrors the current selection as one flag per handle; index must lie within
                // AdjustableFrequencies.
                var arrayOfSelectedIndices = new bool[AdjustableFrequencies.Count];

                for (var i = 0; i < arrayOfSelectedIndices.Length; ++i)
                    arrayOfSelectedIndices[i] = idxList.Contains(i);

                // A plain click on a handle that is already selected keeps a multi-selection
                // intact so the following drag moves all selected handles.
                if (!shift && !ctrl && arrayOfSelectedIndices[index])
                {
                    selectionChanged = true;
                }
                else
                {
                    for (var i = 0; i < arrayOfSelectedIndices.Length; ++i)
                        if (!shift && !ctrl)
                        {
                            arrayOfSelectedIndices[i] = (i == index);
                            LastIdxClickedForCalculatingShiftRange = index; // keep track of the last index so it can be used as a starting point
                            selectionChanged = true;
                        }
                        else if (shift)
                        {
                            // use the last selected index clicked to determine range
                            if (LastIdxClickedForCalculatingShiftRange != -1)
                            {
                                arrayOfSelectedIndices[i] =
                                    i >= Math.Min(LastIdxClickedForCalculatingShiftRange, index) &&
                                    i <= Math.Max(LastIdxClickedForCalculatingShiftRange, index);
                            }
                        }
                        else if (ctrl)
                        {
                            // Ctrl toggles only the clicked handle and leaves the anchor
                            // unchanged.
                            if (i == index)
                            {
                                arrayOfSelectedIndices[i] = !arrayOfSelectedIndices[i];
                            }
                        }

                    // Turns the flags back into an ascending list of selected indices for the
                    // mediator.
                    var secondarySelectedIndices = new List<int>();
                    var q = 0;
                    foreach (var b in arrayOfSelectedIndices)
                    {
                        if (b)
                        {
                            secondarySelectedIndices.Add(q);
                        }

                        q++;
                    }

                    // The mediator can refuse the selection; a plain click then reports no drag.
                    if (!WpfGraphicalAdjustmentsService.SetSelectedIndices(CurveInputLevel, secondarySelectedIndices,
                            Side))
                    {
                        selectionChanged = false;
                    }
                }

                if (selectionChanged)
                {
                    // The drag range is measured on the clicked handle only, not on the whole
                    // selection.
                    var newSelectedIdx = new List<int> {index};
                    var adjustments = GetMinMaxAdjustmentOnCurrentMemory(CurveInputLevel, newSelectedIdx);
                    var firstPos = 0;
                    var firstMaxPos = 0;
                    var count = 0;
                    // Averages Position and MaxPosition over the int proxies with integer
                    // division. For example, positions 10 and 13 with maxima 40 and 41 give curPos
                    // 11 and maxPos 40. If no proxy is found, it falls through to the zero result.
                    foreach (var a in adjustments)
                    {
                        if (a is FittingAdjustmentProxy<int> adjustmentProxy)
                        {
                            firstPos += adjustmentProxy.Position;
                            firstMaxPos += adjustmentProxy.MaxPosition;
                            count++;
                        }
                    }

                    if (count > 0)
                    {
                        curPos = firstPos / count;
                        maxPos = firstMaxPos / count;
                        minPos = 0;
                        return true;
                    }
                }
            }

            minPos = maxPos = curPos = 0;
            return false;
        }


        /// <summary>
        /// Must be called before OnAdjustmentSequenceEnd, which reads the context and the initial
        /// positions set here. Every adjustment change in between belongs to the one binaural event
        /// transaction.
        /// </summary>
        public void OnAdjustmentSequenceBegin()
        {
            _transactionContext = new EventTransactionContext(TransactionType.All);
            _transactionDisposable = _fittingDataManager.CreateBinauralEventTransaction(_transactionContext);
            _initialPositions = GetPositionsOfSelectedIndices();
            DownwardAdjustmentOccurred = false;
            UpwardAdjustmentOccurred = false;
        }
        
        /// <summary>
        /// Closes a drag sequence. It builds the undo text and the session note context, assigns
        /// them to the open transaction context, tracks the adjustment, and always disposes the
        /// transaction and clears the sequence state, even when an exception is thrown.
        /// </summary>
        public void OnAdjustmentSequenceEnd()
        {
            try
            {
                // A non-empty UndoText set from outside wins. Otherwise the generic text is used,
                // replaced by the curve name plus a direction word when exactly one of upward or
                // downward movement happened; both or neither keeps the generic text.
                string GetGraphicallyAdjustedUndoText()
                {
                    if (UndoText is null or "")
                    {
                        var undoText = GetGenericUndoText();

                        if (UpwardAdjustmentOccurred != DownwardAdjustmentOccurred)
                        {
                            var UpDownText = DownwardAdjustmentOccurred
                                ? UITranslator.GetString(ProFitStringKeys.ProFitString_UndoText_Attenuated)
                                : UITranslator.GetString(ProFitStringKeys.ProFitString_UndoText_Amplified);
                            undoText = string.Format(CultureInfo.InvariantCulture, "{0} {1}",
                                ConvertCILToTooltipText(CurveInputLevel),
                                UpDownText);
                        }

                        return undoText;
                    }
                    else
                    {
                        return UndoText;
                    }
                }

                (string, string) GetSessionAdjustmentString(CurveInputLevel curveInputLevel,
                    IEnumerable<int> channelIndices, IReadOnlyList<IProductChannel> productChannels)
                {
                    // Gives a default and an alternate description, each formed from the
                    // input-level text and the frequency text joined by a space; the boolean
                    // passed to the helpers chooses which form.
                    var defaultParts = new List<string>
                    {
                        AdjustmentEngineUtilities.ConvertInputLevelToString(curveInputLevel, false),
                        AdjustmentEngineUtilities.ChannelIndicesToFrequencyDisplayString(channelIndices, productChannels, false)
                    };
                    var alternateParts = new List<string>
                    {
                        AdjustmentEngineUtilities.ConvertInputLevelToString(curveInputLevel, true),
                        AdjustmentEngineUtilities.ChannelIndicesToFrequencyDisplayString(channelIndices, productChannels, true)
                    };

                    return (string.Join(" ", defaultParts), string.Join(" ", alternateParts));
                }

                // Worked out before the transaction context is filled, while the direction flags
                // still hold this sequence's values.
                string undoTextStr = GetGraphicallyAdjustedUndoText();

                var finalPositions = GetPositionsOfSelectedIndices();
                var averagePositionDeltas = new List<int>();

                // Iterates the sides recorded at sequence begin. Initial and final lists pair up
                // by position in the list, and Average needs at least one selected adjustment on
                // each side.
                foreach (var side in NGConvertUtils.GetDormerex2SingleSideIterator(_initialPositions.SupportedSide))
                {
                    var initialPositionsForSide = _initialPositions[side];
                    var finalPositionsForSide = finalPositions[side];
                    // Deltas are final minus initial per side and averaged, then cut toward zero
                    // by the int cast. For example, initial positions 10 and 12 ending at 7 and 9
                    // give a delta of -3 for that side.
                    averagePositionDeltas.Add((int) initialPositionsForSide
                        .Zip(finalPositionsForSide, (a, b) => b - a).Average());
                }

                // The side averages are averaged again and truncated toward zero. For example, -3
                // and -4 give -3.5 and then -3, a Decrement of 3. A result of 0 is recorded as
                // Increment with amount 0.
                var roundedAverageAdjustmentAmount = (int) averagePositionDeltas.Average();

                // The session note carries the adjustment descriptions, the current preset, the
                // sides involved, hash codes for the selected adjustments, the direction and the
                // absolute amount.
                _transactionContext.SessionNotesAdjustmentContext =
                    new UpDownSessionNotesAdjustmentContext(
                        SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
                            SessionNotesAdjustment,
                            GetSessionAdjustmentString(CurveInputLevel,
                                SelectedIndices,
                                FittingInstrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels),
                            FittingInstrument.CurrentPresetIndex),
                        _initialPositions.SupportedSide,
                        GetAdjustmentHashCodesOfSelectedIndices(),
                        roundedAverageAdjustmentAmount < 0
                            ? UpDownSessionAdjustmentType.Decrement
                            : UpDownSessionAdjustmentType.Increment,
                        Math.Abs(roundedAverageAdjustmentAmount)
                    );
                _transactionContext.UndoText = undoTextStr;

                // Runs only when every step above succeeded; the finally block runs either way.
                TrackGraphicalAdjustments();
            }
            finally
            {
                // Dispose transaction even if an exception is encountered
                _transactionDisposable?.Dispose();
                // Cleared so a later end without a matching begin finds no stale state from the
                // previous drag.
                _transactionDisposable = null;
                _transactionContext = null;
                _initialPositions = null;
            }
        }

        /// <summary>
        /// Streaming fine tuning is recorded separately from Meco fine tuning; derived classes may
        /// override this.
        /// </summary>
        protected virtual SessionNotesAdjustment SessionNotesAdjustment =>
            FittingGraphViewModel.IsStreaming ? SessionNotesAdjustment.AudioStreamingFineTuning : SessionNotesAdjustment.MecoFineTuning;

        /// <summary>
        /// Collects the positions of the selected adjustments per side. This side counts when the
        /// current side selection includes it. The opposite side counts only when it is included,
        /// the pair is binaurally compatible, and the other graph's curve view model is available;
        /// sides left unset are skipped by the iterator.
        /// </summary>
        protected virtual Pair<List<int>> GetPositionsOfSelectedIndices()
        {
            var positions = new Pair<List<int>>();
            var instruments = new Pair<IFittingInstrument>();
            var getAdjustments = new Pair<Func<CurveInputLevel, IFittingInstrument, List<int>, List<IUpDownAdjustment>>>();

            if (CurrentSide.IsSideIncluded(Side))
            {
                instruments[Side] = FittingInstrument;
                getAdjustments[Side] = GetUpDownAdjustmentsOnCurrentMemory;
            }

            if (CurrentSide.IsSideIncluded(Side.GetOppositeSide()) && !ViewModelContext.BinauralCompatibilityProvider.IsBinaurallyIncompatible)
            {
                if (FittingGraphViewModel?.OtherGraphViewModel?.ResponseCurves != null)
                {
                    instruments[Side.GetOppositeSide()] = FittingGraphViewModel.OtherGraphViewModel.ResponseCurves.FittingInstrument;
                    getAdjustments[Side.GetOppositeSide()] =
                        FittingGraphViewModel.OtherGraphViewModel.ResponseCurves.GetUpDownAdjustmentsOnCurrentMemory;
                }
            }

            foreach (var side in NGConvertUtils.GetDormerex2SingleSideIterator(getAdjustments.SupportedSide))
            {
                // Each side uses its own instrument and delegate but this curve's input level and
                // selected indices, so both sides are read at the same handles.
                positions[side] = getAdjustments[side](CurveInputLevel, instruments[side], SelectedIndices).Select(x => x as IAdjustment<int>).Select(x => x.Position).ToList();
            }

            return positions;
        }

        /// <summary>
        /// Same side selection as GetPositionsOfSelectedIndices, but it returns the hash code of
        /// each selected adjustment object, which the session note records in place of positions.
        /// </summary>
        protected virtual Pair<List<int>> GetAdjustmentHashCodesOfSelectedIndices()
        {
            var positions = new Pair<List<int>>();
            var instruments = new Pair<IFittingInstrument>();
            var getAdjustments = new Pair<Func<CurveInputLevel, IFittingInstrument, List<int>, List<IUpDownAdjustment>>>();

            if (CurrentSide.IsSideIncluded(Side))
            {
                instruments[Side] = FittingInstrument;
                getAdjustments[Side] = GetUpDownAdjustmentsOnCurrentMemory;
            }

            if (CurrentSide.IsSideIncluded(Side.GetOppositeSide()) && !ViewModelContext.BinauralCompatibilityProvider.IsBinaurallyIncompatible)
            {
                if (FittingGraphViewModel?.OtherGraphViewModel?.ResponseCurves != null)
                {
                    instruments[Side.GetOppositeSide()] = FittingGraphViewModel.OtherGraphViewModel.ResponseCurves.FittingInstrument;
                    getAdjustments[Side.GetOppositeSide()] =
                        FittingGraphViewModel.OtherGraphViewModel.ResponseCurves.GetUpDownAdjustmentsOnCurrentMemory;
                }
            }

            foreach (var side in NGConvertUtils.GetDormerex2SingleSideIterator(getAdjustments.SupportedSide))
            {
                positions[side] = getAdjustments[side](CurveInputLevel, instruments[side], SelectedIndices).Select(x => x as IAdjustment<int>).Select(x => x.GetHashCode()).ToList();
            }

            return positions;
        }

        protected virtual void TrackGraphicalAdjustments()
        {
            // Reports the input level, the number of selected handles and the total number of
            // handles; SelectedIndices must not be null here.
            DataTracking.TrackData.TrackGraphicalAdjustments(CurveInputLevel.ToString(), SelectedIndices.Count, AdjustableFrequencies.Count);
        }

        /// <summary>
        /// Names the curve for the undo text. The Average level's label depends on whether the
        /// instrument supports dual compression, and any other level value throws.
        /// </summary>
        private string ConvertCILToTooltipText(CurveInputLevel cil)
        {
            switch (cil)
            {
                case CurveInputLevel.Soft:
                    return UITranslator.GetString(ProFitStringKeys.ProFitString_UndoText_SoftCurve);
                case CurveInputLevel.Average:
                    if (InstrumentSupportsDualCompression())
                    {
                        return UITranslator.GetString(ProFitStringKeys.ProFitString_UndoText_AverageCurve);
                    }
                    else
                    {
                        return UITranslator.GetString(ProFitStringKeys.ProFitString_UndoText_MediumCurve);
                    }
                case CurveInputLevel.Loud:
                    return UITranslator.GetString(ProFitStringKeys.ProFitString_UndoText_LoudCurve);
                case CurveInputLevel.MaxOutput:
                    return UITranslator.GetString(ProFitStringKeys.ProFitString_UndoText_MPOCurve);
                default:
                    throw new Exception();
            }
        }

        public void OnAdjustmentChange_MouseOnCurve(int positionDelta, out bool atLeastOneAdjustmentChanged)
        {
            // A drag on the curve body has no primary handle, so index 0 is passed and the
            // resulting primary position is discarded.
            OnAdjustmentChange_MouseOnHandle(0, positionDelta, out _, out atLeastOneAdjustmentChanged);
        }

        /// <summary>
        /// Applies one drag step to every selected adjustment on each side in the current side
        /// selection. The opposite side is skipped when incompatible or when no graph owner is set.
        /// Each side gets its own instrument event transaction. actualNewPrimaryPos is read back
        /// only on this curve's own side.
        /// </summary>
        public virtual void OnAdjustmentChange_MouseOnHandle(int idxPrimaryHandle, int positionDelta,
            out int actualNewPrimaryPos, out bool atLeastOneAdjustmentChanged)
        {
            actualNewPrimaryPos = 0;
            atLeastOneAdjustmentChanged = false;

            // The up/down delegate must be assigned by the owner before any drag.
            if (GetUpDownAdjustmentsOnCurrentMemory == null)
            {
                throw new InvalidOperationException();
            }

            foreach (var side in CurrentSide.GetSingleSideIterator())
            {
                var fi = FittingInstrument;
                var getAdj = GetUpDownAdjustmentsOnCurrentMemory;

                if (side != Side)
                {
                    if (ViewModelContext.BinauralCompatibilityProvider.IsBinaurallyIncompatible || FittingGraphViewModel == null)
                    {
                        continue;
                    }

                    var otherCurve = FittingGraphViewModel.OtherGraphViewModel.ResponseCurves;
                    fi = otherCurve.FittingInstrument;
                    getAdj = otherCurve.GetUpDownAdjustmentsOnCurrentMemory;
                }

                using (fi.CreateEventTransaction())
                {
                    var idx = 0;
                    foreach (var adj in getAdj(CurveInputLevel, fi, SelectedIndices))
                    {
                        var fullRangeAdjustment = adj as IAdjustment<int>;
                        var oldPosition = fullRangeAdjustment.Position;
                        // The delta is subtracted, so a positive delta lowers the position. For
                        // example, position 20 with delta 3 requests 17, and
                        // SetClosestEnabledPosition may settle on a nearby enabled position
                        // instead.
                        var newPos = fullRangeAdjustment.Position - positionDelta;

                        // A zero delta changes nothing and marks no direction.
                        if (newPos != oldPosition)
                        {
                            fullRangeAdjustment.SetClosestEnabledPosition(newPos);
                            atLeastOneAdjustmentChanged = true;

                            if (positionDelta > 0)
                            {
                                DownwardAdjustmentOccurred = true;
                            }

                            if (positionDelta < 0)
                            {
                                UpwardAdjustmentOccurred = true;
                            }
                        }

                        // Pairs adjustments with SelectedIndices by order, which assumes the
                        // delegate returns one adjustment per selected index in that same order.
                        // The position is read after the set so it reflects the position actually
                        // reached.
                        if (Side == side && SelectedIndices[idx] == idxPrimaryHandle)
                            actualNewPrimaryPos = fullRangeAdjustment.Position;

                        idx++;
                    }
                }
            }
        }

        public virtual void OnAdjustmentChange_Keypress(int positionDelta)
        {
            // A key step is a curve-wide drag step whose out results are not needed.
            OnAdjustmentChange_MouseOnHandle(0, positionDelta, out _, out _);
        }

        public void MouseEnterCurve()
        {
            if (_wpfGraphicalAdjustmentsService != null)
            {
                // Hover over the curve is reported to the mediator with this curve's side and
                // input level; without a mediator nothing happens.
                _wpfGraphicalAdjustmentsService.OnMouseEnterCurve(Side, CurveInputLevel);
            }
        }

        public void MouseLeaveCurve()
        {
            if (_wpfGraphicalAdjustmentsService != null)
            {
                _wpfGraphicalAdjustmentsService.OnMouseLeaveCurve(Side, CurveInputLevel);
            }
        }

        /// <summary>
        /// leftIdx and rightIndex are the handles on either side of the click. If neither is
        /// selected, or nothing is selected, every handle becomes selected. The result is false
        /// when there is no mediator or it refuses, and true otherwise.
        /// </summary>
        public virtual bool OnMouseDownOverCurve(int leftIdx, int rightIndex)
        {
            if (_wpfGraphicalAdjustmentsService != null)
            {
                if (SelectedIndices == null || (!SelectedIndices.Contains(leftIdx) && !SelectedIndices.Contains(rightIndex)))
                {
                    var secondarySelectedIndices = new List<int>();
                    for (var i = 0; i < AdjustableFrequencies.Count; i++)
                    {
                        secondarySelectedIndices.Add(i);
                    }

                    if (!WpfGraphicalAdjustmentsService.SetSelectedIndices(CurveInputLevel, secondarySelectedIndices, Side))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the information for the specified bubble.
        /// </summary>
        /// <param name="index"></param>
        /// <returns>Information string for the bubble.</returns>
        public string GetTooltipText(int index)
        {
            // An index beyond the adjustable frequencies, or a null list, yields an empty tooltip.
            string output = "";
            if(AdjustableFrequencies != null && index < (AdjustableFrequencies.Count))
                output = GetSymbolToolTipText(AdjustableFrequencies[index]);

            return output;

        }

        public void OnCurveLostFocus(bool otherCurveGainedFocus)
        {
            // Selection is cleared only if the mediator asks for it on focus loss for this input
            // level and focus did not move to another curve.
            if (_wpfGraphicalAdjustmentsService != null
                && _wpfGraphicalAdjustmentsService.DoesCurveClearSelectionWhenFocusLost(CurveInputLevel)
                && !otherCurveGainedFocus)
            {
                ClearAllSelectedIndices();
            }
        }
        /// <summary>
        /// When non-empty, used as is in place of the generated graphical undo text at sequence
        /// end.
        /// </summary>
        public string UndoText { get; set; }    

        private string GetGenericUndoText()
        {
            return UITranslator.GetString(ProFitStringKeys.ProFitString_UndoText_GraphicalAdjust);
        }

        internal void ClearAllSelectedIndices()
        {
            if (_wpfGraphicalAdjustmentsService != null)
            {
                var emptyList = new List<int>();
                // Goes through the mediator rather than SelectedIndices, so the cleared state is
                // applied in the same way as any other selection change.
                _wpfGraphicalAdjustmentsService.SetSelectedIndices(CurveInputLevel, emptyList, Side);
            }
        }

        internal void SetMinMaxRegion()
        {
            // With no curve loaded, the limit curves keep their previous values.
            if (Curve == null)
            {
                return;
            }

                SetMinMaxRegionForStandardCurve();
        }

        /// <summary>
        /// Reads false while inactive, because the preferences facade exists only between SetActive
        /// and SetInactive.
        /// </summary>
        public bool HideAdjustableRegion => _userPrefs != null ? !_userPrefs.DisplayShadingOnSplGraph : false;
        
        /// <summary>
        /// Computes the limit curves for the current selection. Both stay null unless there is a
        /// selection, the multi-curve view is off, and at least one direction is shown. A direction
        /// not shown gets a copy of the current curve as its limit, so that side's limit equals the
        /// curve itself.
        /// </summary>
        internal void SetMinMaxRegionForStandardCurve()
        {
            if (GetMinMaxAdjustmentOnCurrentMemory == null)
            {
                throw new InvalidOperationException();
            }
            SortedList<int, double> lowerLimit = null;
            SortedList<int, double> upperLimit = null;

            if (SelectedIndices != null && SelectedIndices.Count > 0
                                        && !ShowingMultiCurve)
            {
                if (ShowDecrease || ShowIncrease)
                {
                    // The range is requested with the instrument's current coupler, level unit and
                    // stimulus so the limits match the units of the displayed curve.
                    var paramters = FittingInstrument.ModelAndTargetParameters;
                    var couplerMode = paramters.Coupler;
                    var levelUnit = paramters.LevelUnit;
                    var inputStimulus = paramters.InputStimulus;
                    var range = GetMinimumMaximumRange(couplerMode, levelUnit, inputStimulus, SelectedIndices);
                    lowerLimit = ShowDecrease ? range.MinimumSpectrum.ToSortedList() : GetCopyOfExistingCurve();
                    upperLimit = ShowIncrease ? range.MaximumSpectrum.ToSortedList() : GetCopyOfExistingCurve();
                }
            }

            // Assigned together so both bindings update from the same computation.
            UpperLimit = upperLimit;
            LowerLimit = lowerLimit;
        }

        protected virtual SpectrumRange GetMinimumMaximumRange(CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, List<int> selectedIndices)
        {
            // Uses the model input source of the owning graph and this curve's ModelInputLevel;
            // FittingGraphViewModel must be set.
            return ModelingResponseService.GetMinimumMaximumRange(
                FittingGraphViewModel.GetModelInputSource(), ModelInputLevel, couplerMode, levelUnit, inputStimulusType, true, selectedIndices);
        }

        /// <summary>
        /// Assigned by the owner. A null value makes handle clicks and the limit computation throw
        /// InvalidOperationException.
        /// </summary>
        public Func<CurveInputLevel, List<int>, List<IMinMaxMeasurableAdjustment>> GetMinMaxAdjustmentOnCurrentMemory { get; internal set; }
        /// <summary>
        /// Assigned by the owner and also read from the opposite curve for binaural changes; a null
        /// value makes drags throw.
        /// </summary>
        public Func<CurveInputLevel, IFittingInstrument, List<int>, List<IUpDownAdjustment>> GetUpDownAdjustmentsOnCurrentMemory
        {
            get;
            internal set;
        }

        public int ModelInputLevel { get; internal set; }

        private SortedList<int, double> GetCopyOfExistingCurve()
        {
            // Returns a separate list so a limit never shares its instance with Curve; a null
            // curve gives an empty list.
            var result = new SortedList<int, double>();

            if (Curve != null)
            {
                foreach (var pair in Curve)
                    result.Add(pair.Key, pair.Value);
            }

            return result;
        }

        /// <summary>
        /// Builds the tooltip for one handle frequency. Below 1000 the frequency is shown in Hz.
        /// Whole kHz values print plainly, for example 2000 gives 2, and others get one decimal,
        /// for example 1500 gives 1.5. Curve must contain the frequency as a key.
        /// </summary>
        private string GetSymbolToolTipText(int frequency)
        {
            if (FittingInstrument.VirtualHearingAid == null || Curve == null)
            {
                return "";
            }

            string frequencyAsStr;
            var khzStr = String.Empty;

            if (frequency < 1000)
            {
                frequencyAsStr = frequency.ToString(CultureInfo.CurrentCulture);
                khzStr = UITranslator.GetString(ProFitStringKeys.ProFitString_Format_ToolToptext_FrequencyLine_Hz);
            }
            else
            {
                khzStr = UITranslator.GetString(ProFitStringKeys.ProFitString_Format_ToolToptext_FrequencyLine_kHz);
                if ((frequency % 1000m) == 0)
                {
                    frequencyAsStr = string.Format(CultureInfo.CurrentCulture, "{0}", frequency / 1000m);
                }
                else
                {
                    frequencyAsStr = string.Format(CultureInfo.CurrentCulture, "{0:N1}", frequency / 1000m);
                }
            }

            // The translated format gets the curve value rounded half away from zero (12.5 gives
            // 13) as {0} and the frequency text as {1}.
            string tooltip = String.Format(CultureInfo.CurrentCulture, khzStr,
                Math.Round(Curve[frequency], 0, MidpointRounding.AwayFromZero), frequencyAsStr);

            var parameters = FittingInstrument.ModelAndTargetParameters;
            // When the display is not already 2cc, sinusoid and dB, a second line with the 2cc
            // sinusoid gain is added.
            if (parameters.Coupler != CouplerMode.TwoCc
                || parameters.InputStimulus != InputStimulusType.Sinusoid
                || parameters.LevelUnit != LevelUnit.Db)
            {
                tooltip = Append2ccSinusoidGainTooltip(frequency, tooltip);
            }

            return tooltip;
        }

        /// <summary>
        /// Picks the input level and category for this curve. MaxOutput uses the constant 200 in
        /// the code with the MPO category, and any level not listed falls back to the soft input
        /// level.
        /// </summary>
        private string Append2ccSinusoidGainTooltip(int frequency, string input)
        {
            InputLevelCategory inputCat;
            int? inputLevel = null;

            switch (CurveInputLevel)
            {
                case CurveInputLevel.Average:
                    inputLevel = FittingInstrument.ModelAndTargetParameters.AverageInputLevel;
                    inputCat = InputLevelCategory.Average;
                    break;
                case CurveInputLevel.Loud:
                    inputLevel = FittingInstrument.ModelAndTargetParameters.LoudInputLevel;
                    inputCat = InputLevelCategory.Loud;
                    break;
                case CurveInputLevel.MaxOutput:
                    inputLevel = 200;
                    inputCat = InputLevelCategory.MPO;
                    break;
                default:
                    inputLevel = FittingInstrument.ModelAndTargetParameters.SoftInputLevel;
                    inputCat = InputLevelCategory.Soft;
                    break;
            }

            // Requests the modeled response for the current preset at the single chosen level,
            // always in 2cc, dB and sinusoid, whatever the display settings are.
            var spectrums =
                FittingInstrument.VirtualHearingAid.GetComponent<IModelingResponseService>()
                    .GetModeledResponse(FittingInstrument.CurrentPresetIndex, new List<int> {inputLevel.Value},
                        CouplerMode.TwoCc, LevelUnit.Db, InputStimulusType.Sinusoid, false);

            var strFormatKey = (CurveInputLevel == CurveInputLevel.MaxOutput) ? ProFitStringKeys.ProFitString_Format_ToolToptext_2ccSinusoidGainAtMaxPower : ProFitStringKeys.ProFitString_Format_ToolToptext_2ccSinusoidGainAtInputDb;
            var strFormat = UITranslator.GetString(strFormatKey);

            // Takes the first spectrum whose key maps to the chosen category and reads its value
            // at the frequency; First throws if no spectrum matches.
            var output = spectrums.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == inputCat).Value[frequency];
            // The gain is rounded half away from zero and added after a newline to the existing
            // tooltip text.
            return input + "\n" + string.Format(CultureInfo.CurrentCulture, strFormat, Math.Round(output, 0, MidpointRounding.AwayFromZero));
        }
    }
}
