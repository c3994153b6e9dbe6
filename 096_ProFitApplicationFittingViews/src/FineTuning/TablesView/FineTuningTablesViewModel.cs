/*
 * Drives a fine-tuning table of gain cells, with soft, average, loud and max-output rows per
 * channel, and keeps its selection in step with frequency-curve highlights on an optional visual
 * cues mediator. On activation it builds or reuses a FineTuningSelectionManager sized from the
 * current instrument's channel configuration, then subscribes to selection, side, mediator and
 * target-level events. SetInactive undoes those subscriptions and disposes the
 * DualCompressionFittingViewModel. Table selection becomes highlight ranges and adjustment indices
 * on the mediator, and mediator updates set cell selection back in the table.
 * SelectionInProgressRefCountMap stops each direction from re-triggering the other, and per-side
 * up/down adjustments report their increments to data tracking.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.TableView;
using ProFit.Application.FittingViews.TableView.Interfaces;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    /// <summary>
    /// The MEF attributes ask for one shared instance per container. Subclasses supply the memory
    /// type, the music mode, the Meco source, the navigation commands and the
    /// DualCompressionFittingViewModel through the abstract members.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public abstract class FineTuningTablesViewModel : AdjustmentFittingViewModel, ITableKeyboardInputManager, IDisposable
    {
        /// <summary>
        /// Can be null if the project doesn't support Visual Cues.
        /// </summary>
        private readonly IVisualCuesMediatorService _visualCuesMediatorService;
        
        /// <summary>
        /// Memory type recorded at the last setup or deactivation. SetupSelectionManagerIfNeeded
        /// compares it with GetMemoryType() to decide whether the selection manager must be
        /// rebuilt.
        /// </summary>
        private FineTuningMemoryType _previousMemoryType;

        /// <summary>
        /// One entry per gog, true when that gog is collapsed, indexed by gog index. It is created
        /// in SetupSelectionManagerIfNeeded with FineTuningSelectionManager.GroupsPerGog.Count
        /// entries, so it is null until the first setup and is replaced, losing its state, on every
        /// rebuild.
        /// </summary>
        internal List<bool> GogsCollapsed;

        /// <summary>
        /// Backing field for CRRowsVisible; starts false.
        /// </summary>
        private bool _crRowsVisible;

        private DualCompressionFittingViewModel _dualCompressionFittingViewModel;
        private UpDownBinauralAdjustmentViewModel _upDownBinauralVM;

        /// <summary>
        /// Up/down adjustment last created for each side by GetUpDownAdjustment. It is kept so that
        /// its Incremented and Decremented handlers can be detached and the object disposed before
        /// a replacement is made or the view models are refreshed.
        /// </summary>
        private TableMultiUpDownAdjustment _mostRecentUpDownAdjustment_Left;
        private TableMultiUpDownAdjustment _mostRecentUpDownAdjustment_Right;

        /// <summary>
        /// Created lazily on first read of the matching property and then cached.
        /// </summary>
        private DelegateCommand _navToSlidersCommand;
        private DelegateCommand _navToQuickFitCommand;
        private DelegateCommand _nullCommand;

        /// <summary>
        /// These two lists are parallel: index i of one pairs with index i of the other, so
        /// CurveInputLevel.Loud at index 2 maps to "GainLoud". ConvertCILToAdjustmentName and
        /// GetCurrentHighlightRangesAndSelectedIndices depend on both lists keeping the same order
        /// and length. That order also matches the list of cell lists built in
        /// GetCurrentHighlightRangesAndSelectedIndices.
        /// </summary>
        private static readonly List<string> _adjustmentNamesForEachInputLevel = new List<string> { "GainSoft", "GainAverage", "GainLoud", "MaxOutput" };
        private static readonly List<CurveInputLevel> _curveInputLevels = new List<CurveInputLevel> { CurveInputLevel.Soft, CurveInputLevel.Average, CurveInputLevel.Loud, CurveInputLevel.MaxOutput };

        private FineTuningSelectionManager _fineTuningSelectionManager;

        /// <summary>
        /// Raises the soft, medium and loud target-level change events that are subscribed while
        /// the view is active.
        /// </summary>
        private readonly TargetTabUserPreferencesFacade _targetUserPrefs = new TargetTabUserPreferencesFacade();

        /// <summary>
        /// Reentrancy guard per curve level. A handler increments a level's count while it pushes
        /// changes to the mediator and decrements it afterwards. Mediator callbacks that arrive for
        /// a level whose count is above zero are ignored, so a table-to-curve-to-table loop stops
        /// after one pass. All four keys are seeded in the constructor, because a missing key would
        /// make the indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<CurveInputLevel, int> SelectionInProgressRefCountMap = new Dictionary<CurveInputLevel, int>();

        /// <summary>
        /// Source handed to every TableMultiUpDownAdjustment created in GetUpDownAdjustment.
        /// </summary>
        protected abstract MecoModelInputSource GetMecoControlsSource();
        /// <summary>
        /// Filled in by MEF import. RefreshAdjustmentViewModels reads it to check whether the
        /// current memory is a dedicated music preset.
        /// </summary>
        [Import] public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }

        /// <summary>
        /// When true, the music channel lists and the three music group labels are used, and
        /// MPORowVisible always reports false.
        /// </summary>
        public abstract bool IsDedicatedMusic { get; }

        /// <summary>
        /// A change in this value between activations or side changes causes the selection manager
        /// to be rebuilt.
        /// </summary>
        protected abstract FineTuningMemoryType GetMemoryType();

        /// <summary>
        /// Called only from RefreshAdjustmentViewModels, with the up/down view model just built
        /// there and the current selection manager.
        /// </summary>
        protected abstract DualCompressionFittingViewModel CreateDualCompressionFittingViewModel(
            UpDownBinauralAdjustmentViewModel upDownBinauralAdjustmentViewModel,
            FineTuningSelectionManager fineTuningSelectionManager);

        /// <summary>
        /// visualCuesMediatorService may be null. Every use in this class goes through a null check
        /// or a null-conditional call, so the table still works without curve feedback.
        /// </summary>
        protected FineTuningTablesViewModel(IFittingViewModelContext context, IVisualCuesMediatorService visualCuesMediatorService, bool isStreaming)
            : base(context)
        {
            _visualCuesMediatorService = visualCuesMediatorService;

            // Seed every level at zero so the guard can be read and incremented without first
            // checking for the key.
            SelectionInProgressRefCountMap.Add(CurveInputLevel.Soft, 0);
            SelectionInProgressRefCountMap.Add(CurveInputLevel.Average, 0);
            SelectionInProgressRefCountMap.Add(CurveInputLevel.Loud, 0);
            SelectionInProgressRefCountMap.Add(CurveInputLevel.MaxOutput, 0);

            IsStreaming = isStreaming;
        }

        /// <summary>
        /// Passed with each increment or decrement record to TrackData.TrackFineTuningTableData.
        /// </summary>
        protected bool IsStreaming { get; }

        /// <summary>
        /// Public disposal only delegates to the virtual overload; no finalizer is declared.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the selection manager and the table view model. The disposing flag is not
        /// checked, so both calls run the same way whatever is passed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            FineTuningSelectionManager?.Dispose();
            DualCompressionFittingViewModel?.Dispose();
        }

        /// <summary>
        /// Returns the channel count of each fine-tuning sub-group, in order. For example,
        /// sub-groups holding 2, 2 and 4 product channel indexes give [2, 2, 4]. The music
        /// sub-group list is used instead when IsDedicatedMusic is true. The result is passed to
        /// the FineTuningSelectionManager constructor.
        /// </summary>
        private List<int> GetChannelsPerGroup(IFittingInstrument fi)
        {
            var channelsPerGroup = new List<int>();
            IChannelConfiguration channelConfiguration = fi.VirtualHearingAid.ChannelConfiguration;
            IReadOnlyList<IFineTuningSubGroupChannel> subGroupChannels = channelConfiguration.FineTuningSubGroupChannels;
            if (IsDedicatedMusic)
            {
                subGroupChannels = channelConfiguration.MusicFineTuningSubGroupChannels;
            }
            foreach (IFineTuningSubGroupChannel subGroupChannel in subGroupChannels)
            {
                channelsPerGroup.Add(subGroupChannel.ProductChannelIndexes.Count);
            }
            return channelsPerGroup;
        }

        /// <summary>
        /// Returns, for each top-level fine-tuning channel, how many sub-groups it contains. The
        /// music list is used in music mode. The list's count picks the label set in GetGogLabels,
        /// and the list itself goes to the FineTuningSelectionManager constructor.
        /// </summary>
        private List<int> GetGroupsPerGOG(IFittingInstrument fi)
        {
            var groupsPerGog = new List<int>();
            IChannelConfiguration channelConfiguration = fi.VirtualHearingAid.ChannelConfiguration;
            IReadOnlyList<IFineTuningGroupChannel> groupChannels = channelConfiguration.FineTuningChannels;
            if (IsDedicatedMusic)
            {
                groupChannels = channelConfiguration.MusicFineTuningChannels;
            }
            foreach (IFineTuningGroupChannel groupChannel in groupChannels)
            {
                groupsPerGog.Add(groupChannel.SubGroupChannelIndexes.Count);
            }
            return groupsPerGog;
        }

        /// <summary>
        /// Music mode always returns three labels, whatever qtyGroups is. Otherwise 2 gives
        /// Low/High, 3 gives Low/Mid/High and 4 adds UltraHigh. Any other count throws
        /// IndexOutOfRangeException, which propagates out of SetupSelectionManagerIfNeeded.
        /// </summary>
        private List<string> GetGogLabels(int qtyGroups)
        {
            if (IsDedicatedMusic)
            {
                return new List<string>
                {
                    UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Tables_MusicLowGroupLabel),
                    UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Tables_MusicMidGroupLabel),
                    UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Tables_MusicHighGroupLabel)
                };
            }

            switch (qtyGroups)
            {
                case 2:
                    return new List<string>
                    {
                        UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Tables_LowGroupLabel),
                        UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Tables_HighGroupLabel)
                    };
                case 3:
                    return new List<string>
                    {
                        UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Tables_LowGroupLabel),
                        UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Tables_MidGroupLabel),
                        UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Tables_HighGroupLabel)
                    };
                case 4:
                    return new List<string>
                    {
                        UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Tables_LowGroupLabel),
                        UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Tables_MidGroupLabel),
                        UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Tables_HighGroupLabel),
                        UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Tables_UltraHighGroupLabel)
                    };
                default:
                    throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// On a side change, the highlights are pushed again with the mediator's selected indices
        /// cleared, and then the table re-raises its row-selected bindings for the new side.
        /// </summary>
        private void CurrentSideProvider_CurrentSideChanged(object sender, EventArgs e)
        {
            UpdateCurvesWithCurrentHighlightRanges(true);

            if (DualCompressionFittingViewModel != null)
            {
                DualCompressionFittingViewModel.FireEventsForRowsSelectedProperties();
            }
        }

        /// <summary>
        /// Because of how the UI works, it's possible to highlight a curve region in one tab even if its corrsponding adjustment
        /// row in an entirely different, not-yet-visited tab isn't visible. Switching to that tab will show the row, but also clear
        /// the curve highlights.
        /// Calling this function updates the curves on whatever tab is active to the relevant highlight ranges for any curve
        /// region selected by an adjustment row anywhere (even in inactive tabs).
        /// </summary>
        private void UpdateCurvesWithCurrentHighlightRanges(bool clearAllSelections)
        {
            // Return at once if any level is already mid-update. This stops a mediator callback
            // raised during another push from starting a nested full refresh.
            if (SelectionInProgressRefCountMap[CurveInputLevel.Soft] > 0 ||
                SelectionInProgressRefCountMap[CurveInputLevel.Average] > 0 ||
                SelectionInProgressRefCountMap[CurveInputLevel.Loud] > 0 ||
                SelectionInProgressRefCountMap[CurveInputLevel.MaxOutput] > 0)
            {
                return;
            }
            // Mark all four levels busy so that mediator events raised by the calls below are
            // dropped by mediator_SelectedAdjustmentsChanged instead of being written back into
            // the table.
            SelectionInProgressRefCountMap[CurveInputLevel.Soft]++;
            SelectionInProgressRefCountMap[CurveInputLevel.Average]++;
            SelectionInProgressRefCountMap[CurveInputLevel.Loud]++;
            SelectionInProgressRefCountMap[CurveInputLevel.MaxOutput]++;

            Dictionary<CurveInputLevel, List<FrequencyHighlightRange>> highlightRanges;
            Dictionary<string, List<int>> selectedIndices;
            Dictionary<string, List<int>> hoveredIndices;
            Dictionary<string, List<int>> weakSelectedIndices;

            GetCurrentHighlightRangesAndSelectedIndices(
                out highlightRanges,
                out selectedIndices,
                out hoveredIndices,
                out weakSelectedIndices);

            // A null mediator counts as not showing multicurve. The standard branch then makes
            // only null-conditional calls, so without a mediator this method just builds the
            // dictionaries.
            if (_visualCuesMediatorService?.ShowingMulticurve ?? false)
            {
                // Clear any fully highlighted curve before drawing the partial ranges.
                _visualCuesMediatorService.SetFullyHighlightedCurves(CurveInputLevel.None);

                //Bypass standard multicurve mechanisms for highlighting a single range in each curve, since the view model has knowledge of all ranges across the curves.
                List<FrequencyHighlightRange> mostRanges = highlightRanges.Values.OrderByDescending(list => list.Count).FirstOrDefault();
                // mostRanges is the level list with the most ranges; on a tie, the first one in
                // dictionary order wins. firstWithRanges is the first other non-empty list. Only
                // these two are merged. For example, Soft with 1 range, Average with 3 and Loud
                // with 2 gives Average plus Soft, and Loud's ranges are not sent.
                List<FrequencyHighlightRange> firstWithRanges = highlightRanges.Values.FirstOrDefault(list => list.Count > 0 && list != mostRanges);
                if (firstWithRanges != null)
                {
                    mostRanges = mostRanges.Union(firstWithRanges).ToList();
                }
                // Sent sorted by MinFrequency in ascending order.
                _visualCuesMediatorService.HighlightMulticurveFrequencyRanges(mostRanges.OrderBy(list => list.MinFrequency).ToList());
            }
            else
            {
                // Standard mode: each level's curve gets its own ranges. Then the hovered and
                // weak-selected indices of each adjustment name are sent for CurrentSide.
                foreach (var kvp in highlightRanges)
                {
                    _visualCuesMediatorService?.HighlightStandardCurveFrequencyRanges(kvp.Key, kvp.Value);
                }

                foreach (var kvp in hoveredIndices)
                {
                    _visualCuesMediatorService?.SetHoveredAdjustmentIndices(kvp.Key, CurrentSide, kvp.Value);
                }
                foreach (var kvp in weakSelectedIndices)
                {
                    _visualCuesMediatorService?.SetWeakSelectedAdjustmentIndices(kvp.Key, CurrentSide, kvp.Value);
                }
            }

            // When clearing, every adjustment name is sent an empty selected-index list for
            // SupportedSide. Only the mediator's selected indices are cleared; the table's cell
            // selection stays as it is. Side changes and activation pass true; selection changes
            // pass false for hover-only updates.
            if (clearAllSelections)
            {
                var emptyIndicesList = new List<int>();
                foreach (var name in selectedIndices.Keys)
                {
                    _visualCuesMediatorService?.SetSelectedAdjustmentIndices(
                        name,
                        SupportedSide,
                        FittingSide.Binaural,
                        emptyIndicesList,
                        false, false);
                }
            }

            // Release the guard taken above. Each increment must be matched here, or later
            // mediator updates for that level stay ignored.
            SelectionInProgressRefCountMap[CurveInputLevel.Soft]--;
            SelectionInProgressRefCountMap[CurveInputLevel.Average]--;
            SelectionInProgressRefCountMap[CurveInputLevel.Loud]--;
            SelectionInProgressRefCountMap[CurveInputLevel.MaxOutput]--;
        }

        /// <summary>
        /// Arrow-key handling. Each adjustment row that has hard-selected cells is moved to one
        /// cell just right of its rightmost selection, or just left of its leftmost. The result is
        /// clamped to 0 through MaxChannelIndex. For example, Loud at {3, 4} with rightward true
        /// becomes {5}, while {0} moving left stays {0}. It returns false and sends nothing when no
        /// row has a selection. The new selection goes only to the mediator; the table learns of it
        /// through VisualCuesMediatorUpdated.
        /// </summary>
        public bool TrySelectNextAdjustmentOnKeyboardInput(bool rightward)
        {
            Dictionary<string, List<int>> selectedIndices;
            Dictionary<CurveInputLevel, List<FrequencyHighlightRange>> highlightRanges;

            Dictionary<string, List<int>> hoveredIndices;
            Dictionary<string, List<int>> weakSelectedIndices;

            GetCurrentHighlightRangesAndSelectedIndices(
                out highlightRanges,
                out selectedIndices,
                out hoveredIndices,
                out weakSelectedIndices);

            // The dictionary always holds four entries, so this is true only when every row has no
            // hard-selected cell.
            if (selectedIndices.All(x => x.Value.Count == 0))
            {
                return false;
            }

            foreach (KeyValuePair<string, List<int>> kvp in selectedIndices)
            {
                if (kvp.Value.Count > 0)
                {
                    int newSelectedIndex = rightward ? kvp.Value.Max() : kvp.Value.Min();
                    newSelectedIndex += rightward ? 1 : -1;
                    newSelectedIndex = Math.Max(0, newSelectedIndex);
                    newSelectedIndex = Math.Min(FineTuningSelectionManager.MaxChannelIndex, newSelectedIndex);

                    _visualCuesMediatorService?.SetSelectedAdjustmentIndices(
                        kvp.Key,
                        SupportedSide,
                        FittingSide.Binaural,
                        new List<int> { newSelectedIndex },
                        true,
                        true);
                }
            }
            return true;
        }

        /// <summary>
        /// Handles selection-manager changes. When HoverSelectionChangesOnlyFlag is set, the
        /// mediator's selected indices are kept and the up/down tooltips are left alone.
        /// </summary>
        private void FineTuningSelectionManager_SelectedChanged()
        {
            bool clearAllSelections = !FineTuningSelectionManager.HoverSelectionChangesOnlyFlag;

            UpdateCurvesWithCurrentHighlightRanges(clearAllSelections);
            DualCompressionFittingViewModel?.FireEventsForRowsSelectedProperties();

            if (!FineTuningSelectionManager.HoverSelectionChangesOnlyFlag && UpDownBinauralVM != null)
            {
                // UpdownTooltipProvider, handed to these view models in
                // RefreshAdjustmentViewModels, picks its text from hard-selected cells, which
                // hover-only changes do not affect.
                UpDownBinauralVM.LeftAdjustment?.UpdateTooltips();
                UpDownBinauralVM.RightAdjustment?.UpdateTooltips();
                UpDownBinauralVM.BinauralAdjustment?.UpdateTooltips();
            }
        }

        /// <summary>
        /// Mediator-to-table direction. When the instruments are binaurally incompatible, updates
        /// set from a side other than CurrentSide are ignored.
        /// </summary>
        private void mediator_SelectedAdjustmentsChanged(object sender, VisualCuesUpdatedEventArgs e)
        {
            if (ViewModelContext.BinauralCompatibilityProvider.IsBinaurallyIncompatible && e.SetFromSide != CurrentSide)
            {
                return;
            }

            CurveInputLevel curveInputLevel = e.CurveInputLevel;
            // A busy level means this event is an echo of a push from this class, so it is
            // dropped.
            if (SelectionInProgressRefCountMap[curveInputLevel] > 0)
            {
                return;
            }
            SelectionInProgressRefCountMap[curveInputLevel]++;

            // The binaural view takes the right side's indices. e.SelectedIndices must contain a
            // key for the resolved side, or the indexer throws.
            FittingSide side = CurrentSide == FittingSide.Binaural ? FittingSide.Right : CurrentSide;
            List<int> selectedIndicesOfSide = e.SelectedIndices[side];

            // Expand every gog that holds a selected channel so that the selected cells are
            // visible.
            foreach (int idxChannel in selectedIndicesOfSide)
            {
                ExpandChannelGroup(idxChannel);
            }

            // SelectedChanged is suppressed while the cells are set, so
            // FineTuningSelectionManager_SelectedChanged does not run once per cell. A cell's
            // position in the level's list is taken as its channel index: with {1, 3} selected,
            // cells 1 and 3 become selected and every other cell is deselected.
            using (FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
            {
                List<CellSelectionInfo> cellSelectionInfos = FineTuningSelectionManager.GetCellSelectionInfosByIdentifier(curveInputLevel);
                int cellIndex = 0;
                foreach (CellSelectionInfo cellSelectionInfo in cellSelectionInfos)
                {
                    cellSelectionInfo.Selected = selectedIndicesOfSide.Contains(cellIndex);
                    cellIndex++;
                }
            }

            // Ranges are recomputed after the table update, and only this level's ranges are sent
            // back to the curves.
            Dictionary<CurveInputLevel, List<FrequencyHighlightRange>> highlightRanges;
            Dictionary<string, List<int>> selectedIndices;
            Dictionary<string, List<int>> hoveredIndices;
            Dictionary<string, List<int>> weakSelectedIndices;

            GetCurrentHighlightRangesAndSelectedIndices(
                out highlightRanges,
                out selectedIndices,
                out hoveredIndices,
                out weakSelectedIndices);

            if (_visualCuesMediatorService?.ShowingMulticurve ?? false)
            {
                _visualCuesMediatorService.SetFullyHighlightedCurves(CurveInputLevel.None);
                _visualCuesMediatorService.HighlightMulticurveFrequencyRanges(highlightRanges[curveInputLevel]);
            }
            else
            {
                _visualCuesMediatorService?.HighlightStandardCurveFrequencyRanges(curveInputLevel, highlightRanges[curveInputLevel]);
            }

            // The mediator is addressed by adjustment name, so the level is first mapped, for
            // example Average to "GainAverage".
            _visualCuesMediatorService?.ClearSelectionWhenGraphLosesFocus(ConvertCILToAdjustmentName(curveInputLevel), false);

            // Release the guard, then recompute which cells the up/down button acts on from the
            // new selection.
            SelectionInProgressRefCountMap[curveInputLevel]--;

            DualCompressionFittingViewModel.RecalcSelectedCellsForUpDownButton();
        }

        /// <summary>
        /// Maps a level to its adjustment name by position in the parallel lists, so MaxOutput
        /// becomes "MaxOutput". CurveInputLevel.None, or any level not in the list, throws
        /// Exception.
        /// </summary>
        private static string ConvertCILToAdjustmentName(CurveInputLevel cil)
        {
            int index = 0;
            foreach (CurveInputLevel curveInputLevel in _curveInputLevels)
            {
                if (curveInputLevel == cil)
                {
                    return _adjustmentNamesForEachInputLevel[index];
                }
                index++;
            }
            throw new Exception();
        }

        /// <summary>
        /// Lets code outside this class notify the view after it has changed GogsCollapsed
        /// directly.
        /// </summary>
        internal void FireAllGroupsCollapsedEvent()
        {
            OnPropertyChanged(nameof(AllGroupsCollapsed));
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value does not change.
        /// </summary>
        public bool CRRowsVisible
        {
            get
            {
                return _crRowsVisible;
            }
            set
            {
                _crRowsVisible = value;
                OnPropertyChanged(nameof(CRRowsVisible));
            }
        }

        private bool _mpoRowVisible = true;

        /// <summary>
        /// Always false in dedicated-music mode, whatever is stored. The setter still stores the
        /// value, so it shows again once music mode ends. Hiding the row also deselects the
        /// MaxOutput cells, so no hidden cell stays selected.
        /// </summary>
        public bool MPORowVisible
        {
            get
            {
                if (IsDedicatedMusic)
                {
                    return false;
                }

                return _mpoRowVisible;
            }
            set
            {
                _mpoRowVisible = value;
                OnPropertyChanged(nameof(MPORowVisible));
                if (!_mpoRowVisible && DualCompressionFittingViewModel != null)
                {
                    //Force MaxOutput TableCellViewModels to deselect themselves to sync with
                    //the relevant UI being hidden
                    DualCompressionFittingViewModel.DeselectMaxOutputCellsWhenRowGetsHidden();
                }
            }
        }

        /// <summary>
        /// The selection manager is ready and subscribed before base.SetActive runs.
        /// SetupSelectionManagerIfNeeded returns false when it reuses the existing manager; that
        /// manager was detached in SetInactive, so it is reattached here. When it returns true, it
        /// has already subscribed, so this branch skips a second subscription.
        /// </summary>
        protected override void SetActive()
        {
            //Create and active fining selection manager in SetActive
            if (!SetupSelectionManagerIfNeeded())
            {
                FineTuningSelectionManager.SelectedChanged += FineTuningSelectionManager_SelectedChanged;
                FineTuningSelectionManager.AttachToEvents();
            }

            base.SetActive();

            // Every subscription from here on is removed again in SetInactive.
            ViewModelContext.CurrentSideProvider.CurrentSideChanged += CurrentSideProvider_CurrentSideChanged;

            if (_visualCuesMediatorService != null)
            {
                _visualCuesMediatorService.VisualCuesMediatorUpdated += mediator_SelectedAdjustmentsChanged;
            }

            _targetUserPrefs.TargetLevelSoftChanged += TargetUserPrefsOnTargetLevelsChanged;
            _targetUserPrefs.TargetLevelMediumChanged += TargetUserPrefsOnTargetLevelsChanged;
            _targetUserPrefs.TargetLevelLoudChanged += TargetUserPrefsOnTargetLevelsChanged;

            // Binaurally incompatible instruments start with no selected cells.
            if (ViewModelContext.BinauralCompatibilityProvider.IsBinaurallyIncompatible)
            {
                FineTuningSelectionManager.DeselectAllCells();
            }

            // Push the current highlights to whichever curves are now shown, clearing the
            // mediator's selected indices.
            UpdateCurvesWithCurrentHighlightRanges(true);

            FireAlwaysTrueFalsePropertyChangedEvents();

            //Covers the case when setting to the same control type, so normal pcn should not be invoked
            OnPropertyChanged(nameof(IsDedicatedMusic));
            FireAllGroupsCollapsedEvent();
        }


        /// <summary>
        /// The setter disposes the previous manager before storing the new one, so replacing the
        /// manager after a memory-type change also releases the old one.
        /// </summary>
        public FineTuningSelectionManager FineTuningSelectionManager
        {
            get { return _fineTuningSelectionManager; }
            private set
            {
                _fineTuningSelectionManager?.Dispose();
                _fineTuningSelectionManager = value;
            }
        }

        /// <summary>
        /// Expands the gog that contains channel idxChannel if it is collapsed. The table refresh
        /// and the AllGroupsCollapsed notification happen only when a
        /// DualCompressionFittingViewModel exists. An index outside the configured channels throws
        /// from GetGogIndexFromChannelIndex.
        /// </summary>
        private void ExpandChannelGroup(int idxChannel)
        {
            int groupIndex = GetGogIndexFromChannelIndex(idxChannel);
            if (GogsCollapsed[groupIndex])
            {
                GogsCollapsed[groupIndex] = false;
                if (DualCompressionFittingViewModel != null)
                {
                    DualCompressionFittingViewModel.UpdateChannelGroupsCollapsedState();
                    OnPropertyChanged(nameof(AllGroupsCollapsed));
                }
            }
        }

        /// <summary>
        /// Each read returns a new command. Running it expands every gog if all were collapsed, and
        /// collapses every gog otherwise; for example, [true, false] gives AllGroupsCollapsed
        /// false, so both become true.
        /// </summary>
        public DelegateCommand ExpandCollapseAllCommand
        {
            get
            {
                return new DelegateCommand(delegate
                {
                    bool desiredSelectedValue = AllGroupsCollapsed;
                    for (int i = 0; i < GogsCollapsed.Count; i++)
                    {
                        GogsCollapsed[i] = !desiredSelectedValue;
                    }
                    DualCompressionFittingViewModel.UpdateChannelGroupsCollapsedState();
                    OnPropertyChanged(nameof(AllGroupsCollapsed));
                });
            }
        }

        /// <summary>
        /// True only when GogsCollapsed is non-null and every entry is true. It is false while the
        /// list is null, and true for an empty list, because All is true on an empty sequence.
        /// </summary>
        public bool AllGroupsCollapsed
        {
            get
            {
                List<bool> collapsedList = GogsCollapsed;
                return collapsedList?.All(b => b) == true;
            }
        }

        /// <summary>
        /// Two-level lookup. The first loop adds up ColumnsPerGroup to find the group holding the
        /// channel; the second adds up GroupsPerGog to find the gog holding that group. With
        /// ColumnsPerGroup [2, 2, 4] and GroupsPerGog [1, 2], channel 3 is before running total 4,
        /// so it is in group 1; group 1 is not below 1 but is below 3, so it is in gog 1. An index
        /// past either total throws Exception.
        /// </summary>
        private int GetGogIndexFromChannelIndex(int idxChannel)
        {
            int iChannel = 0;
            for (int iGroup = 0; iGroup < FineTuningSelectionManager.ColumnsPerGroup.Count; iGroup++)
            {
                iChannel += FineTuningSelectionManager.ColumnsPerGroup[iGroup];
                if (idxChannel < iChannel)
                {
                    int iGog = 0;
                    for (int igOfG = 0; igOfG < FineTuningSelectionManager.GroupsPerGog.Count; igOfG++)
                    {
                        iGog += FineTuningSelectionManager.GroupsPerGog[igOfG];
                        if (iGroup < iGog)
                        {
                            return igOfG;
                        }
                    }
                    break;
                }
            }
            throw new Exception();
        }

        /// <summary>
        /// Teardown that mirrors SetActive. The table view model is disposed and cleared;
        /// RefreshAdjustmentViewModels builds a new one when the view is active again. The memory
        /// type is recorded so the next activation can tell whether it changed.
        /// </summary>
        protected override void SetInactive()
        {
            FineTuningSelectionManager.SelectedChanged -= FineTuningSelectionManager_SelectedChanged;
            FineTuningSelectionManager.DetachFromEvents();

            ViewModelContext.CurrentSideProvider.CurrentSideChanged -= CurrentSideProvider_CurrentSideChanged;

            if (_visualCuesMediatorService != null)
            {
                _visualCuesMediatorService.VisualCuesMediatorUpdated -= mediator_SelectedAdjustmentsChanged;
            }

            _targetUserPrefs.TargetLevelSoftChanged -= TargetUserPrefsOnTargetLevelsChanged;
            _targetUserPrefs.TargetLevelMediumChanged -= TargetUserPrefsOnTargetLevelsChanged;
            _targetUserPrefs.TargetLevelLoudChanged -= TargetUserPrefsOnTargetLevelsChanged;

            if (DualCompressionFittingViewModel != null)
            {
                DualCompressionFittingViewModel.Dispose();
                DualCompressionFittingViewModel = null;
            }

            _previousMemoryType = GetMemoryType();

            base.SetInactive();
        }

        /// <summary>
        /// Returns true if the selectionManager is Set
        /// </summary>
        protected bool SetupSelectionManagerIfNeeded()
        {
            // The variable is true when there is no manager yet or the memory type differs from
            // the recorded one. That is exactly when a new manager is built and subscribed, and
            // the method returns it.
            bool selectionManagerSetPreviously = FineTuningSelectionManager == null || _previousMemoryType != GetMemoryType();
            _previousMemoryType = GetMemoryType();
            if (selectionManagerSetPreviously)
            {
                // Unhook the old manager before the property setter disposes it.
                if (FineTuningSelectionManager != null)
                {
                    FineTuningSelectionManager.SelectedChanged -= FineTuningSelectionManager_SelectedChanged;
                    FineTuningSelectionManager.DetachFromEvents();
                }

                // The new manager's columns, groups and labels all come from one current fitting
                // instrument.
                var fiToUse = GetACurrentFittingInstrument();
                var channelsPerGroup = GetChannelsPerGroup(fiToUse);
                var groupsPerGog = GetGroupsPerGOG(fiToUse);
                var gogLabels = GetGogLabels(groupsPerGog.Count);

                FineTuningSelectionManager = new FineTuningSelectionManager(fiToUse, channelsPerGroup, gogLabels, groupsPerGog, MusicCuesMediator.Instance);

                // defaultCollapsed is true only when the HiDef feature is supported and the active
                // view is FineTuning or MusicFineTuning. The casts to NavigationController throw
                // InvalidCastException if AppController.Instance is some other type.
                bool defaultCollapsed = UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.HiDef) && (((NavigationController)AppController.Instance).ActiveView.IsViewType(FittingViewType.FineTuning) || ((NavigationController)AppController.Instance).ActiveView.IsViewType(FittingViewType.MusicFineTuning));

                // Each entry gets !defaultCollapsed. So with HiDef in a fine-tuning view, every
                // gog starts expanded; in every other case, every gog starts collapsed.
                GogsCollapsed = new List<bool>();
                for (int i = 0; i < FineTuningSelectionManager.GroupsPerGog.Count; ++i)
                {
                    GogsCollapsed.Add(!defaultCollapsed);
                }

                // Subscribe only after GogsCollapsed exists, since selection handlers can expand
                // gogs through it.
                FineTuningSelectionManager.SelectedChanged += FineTuningSelectionManager_SelectedChanged;
                FineTuningSelectionManager.AttachToEvents();
            }

            return selectionManagerSetPreviously;
        }

        /// <summary>
        /// A side change can change the memory type. When that rebuilds the manager, the adjustment
        /// view models are rebuilt against it before the base class handles the change.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            OnPropertyChanged(nameof(IsDedicatedMusic));
            if (SetupSelectionManagerIfNeeded())
            {
                //this refreshes all viewmodels associated with an adjustment. Including upDownViewModel and etc.
                RefreshAdjustmentViewModels();
            }
            base.OnSideChanged(e);
        }

        /// <summary>
        /// Runs for soft, medium and loud target-level changes alike.
        /// </summary>
        private void TargetUserPrefsOnTargetLevelsChanged()
        {
            //Force a re-evaluation of Gains/MPO since target input levels may have changed
            DualCompressionFittingViewModel.OnTargetInputLevelsChanged();
        }

        /// <summary>
        /// Only model changes that are not preset changes refresh the left table data. The
        /// null-conditional call covers the time when no table view model exists.
        /// </summary>
        protected override void LeftFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            base.LeftFI_FittingDataChanged(sender, e);
            if(!e.CurrentPresetChanged && e.ModelChanged)
            {
                DualCompressionFittingViewModel?.UpdateTablesWithModelData(FittingSide.Left);
            }
        }

        protected override void RightFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            base.RightFI_FittingDataChanged(sender, e);
            if (!e.CurrentPresetChanged && e.ModelChanged)
            {
                DualCompressionFittingViewModel?.UpdateTablesWithModelData(FittingSide.Right);
            }
        }

        /// <summary>
        /// Tooltip precedence: a hard-selected whole channel first, then the loud, average, soft
        /// and max-output rows. For example, with one loud cell and one soft cell hard-selected,
        /// the loud text is returned. An empty string is returned when nothing is hard-selected.
        /// </summary>
        private string UpdownTooltipProvider()
        {
            //should trigger first
            if (FineTuningSelectionManager.AllChannelSelectionInfos.Any(csi => csi.IsHardSelected()))
            {
                return UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Simple_UpDownButtonGroupToolTip);
            }
            else if (FineTuningSelectionManager.LoudCellSelectionInfoList.Any(csi => csi.IsHardSelected()))
            {
                return UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Simple_UpDownButtonLoudToolTip);
            }
            else if (FineTuningSelectionManager.AverageCellSelectionInfoList.Any(csi => csi.IsHardSelected()))
            {
                return UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Simple_UpDownButtonAverageToolTip);
            }
            else if (FineTuningSelectionManager.SoftCellSelectionInfoList.Any(csi => csi.IsHardSelected()))
            {
                return UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Simple_UpDownButtonSoftToolTip);
            }
            else if (FineTuningSelectionManager.MaxOutputCellSelectionInfoList.Any(csi => csi.IsHardSelected()))
            {
                return UITranslator.GetString(ProFitStringKeys.Fittings_FineTuning_Simple_UpDownButtonMaxOutputToolTip);
            }
            return "";
        }

        /// <summary>
        /// Rebuild order: the base refresh runs first, then the previous per-side up/down
        /// adjustments are detached and disposed. Next the binaural up/down view model is built;
        /// its factory calls GetUpDownAdjustment, which creates fresh per-side adjustments. Preview
        /// events are hooked next, and last, when active, a new table view model is built.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();

            if (_mostRecentUpDownAdjustment_Left != null)
            {
                _mostRecentUpDownAdjustment_Left.Incremented -= _mostRecentUpDownAdjustment_Left_Incremented;
                _mostRecentUpDownAdjustment_Left.Decremented -= _mostRecentUpDownAdjustment_Left_Decremented;
                _mostRecentUpDownAdjustment_Left.Dispose();
                _mostRecentUpDownAdjustment_Left = null;
            }

            if (_mostRecentUpDownAdjustment_Right != null)
            {
                _mostRecentUpDownAdjustment_Right.Incremented -= _mostRecentUpDownAdjustment_Right_Incremented;
                _mostRecentUpDownAdjustment_Right.Decremented -= _mostRecentUpDownAdjustment_Right_Decremented;
                _mostRecentUpDownAdjustment_Right.Dispose();
                _mostRecentUpDownAdjustment_Right = null;
            }

            var oldUpDownBinauralVM = UpDownBinauralVM;
            UpDownBinauralVM = RefreshAdjustmentViewModel(
                oldUpDownBinauralVM,
                new MultiAdjustmentUpDownAdjustmentViewModelFactory() { UseTransactionalCommands = true },
                GetUpDownAdjustment,
                UpdownTooltipProvider,
                true);

            if (UpDownBinauralVM != null)
            {
                // Each side's increment and decrement commands report IsCommandPreviewed changes
                // to OnPreviewableCommandPropertyChanged. The cast requires those commands to
                // derive from BaseNotifyPropertyChanged; otherwise it throws InvalidCastException.
                foreach (var vm in new IUpDownAdjustmentViewModel[]
                {
                    UpDownBinauralVM.LeftAdjustment,
                    UpDownBinauralVM.RightAdjustment,
                    UpDownBinauralVM.BinauralAdjustment
                })
                {
                    if (vm != null)
                    {
                        ((BaseNotifyPropertyChanged)vm.IncrementCommand).PropertyChanged += OnPreviewableCommandPropertyChanged;
                        ((BaseNotifyPropertyChanged)vm.DecrementCommand).PropertyChanged += OnPreviewableCommandPropertyChanged;
                    }
                }
            }
            
            // If this tab is active and we are in the middle of switching between dedicated music and not, then we need to recreate this view model now
            if (IsActive && PresetUtils.IsDedicatedMusicPreset(GetACurrentFittingInstrument().VirtualHearingAid, CurrentMemoryIndexProvider.CurrentMemoryIndex) == IsDedicatedMusic)
            {
                // The new table view model is fully initialised before it replaces the old one:
                // model data for the supported and compatible side, enabled sides, collapsed
                // groups and hidden rows. The old one is disposed only just before the swap.
                var dcfVM = CreateDualCompressionFittingViewModel(UpDownBinauralVM, FineTuningSelectionManager);

                dcfVM.UpdateTablesWithModelData(dcfVM.GetSupportedAndCompatibleSideFromCurrentSide());
                dcfVM.UpdateIsSideEnabled();

                dcfVM.UpdateChannelGroupsCollapsedState();
                dcfVM.UpdateRowHiddenState();

                DualCompressionFittingViewModel?.Dispose();
                DualCompressionFittingViewModel = dcfVM;
                DualCompressionFittingViewModel.RecalcSelectedCellsForUpDownButton();
            }
        }

        /// <summary>
        /// When an increment or decrement command changes IsCommandPreviewed, the current selection
        /// is shown on the mediator for that command's side while previewed and cleared when it is
        /// not. All four levels are marked busy, so the resulting mediator events do not write back
        /// into the table.
        /// </summary>
        private void OnPreviewableCommandPropertyChanged(object o, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PreviewableCommand.IsCommandPreviewed))
            {
                SelectionInProgressRefCountMap[CurveInputLevel.Soft]++;
                SelectionInProgressRefCountMap[CurveInputLevel.Average]++;
                SelectionInProgressRefCountMap[CurveInputLevel.Loud]++;
                SelectionInProgressRefCountMap[CurveInputLevel.MaxOutput]++;

                var previewableCommand = (PreviewableCommand)o;
                // The side defaults to Left, and the right, left and binaural commands are checked
                // in that order, so a later match wins. isDown stays true for increment commands
                // and becomes false for any side's DecrementCommand; it is then passed on as set.
                var fittingSide = FittingSide.Left;
                bool isDown = true;

                if (UpDownBinauralVM.RightAdjustment != null)
                {
                    if (previewableCommand == UpDownBinauralVM.RightAdjustment.IncrementCommand
                        || previewableCommand == UpDownBinauralVM.RightAdjustment.DecrementCommand)
                    {
                        fittingSide = FittingSide.Right;
                    }
                    if (previewableCommand == UpDownBinauralVM.RightAdjustment.DecrementCommand)
                    {
                        isDown = false;
                    }
                }
                if (UpDownBinauralVM.LeftAdjustment != null)
                {
                    if (previewableCommand == UpDownBinauralVM.LeftAdjustment.IncrementCommand
                        || previewableCommand == UpDownBinauralVM.LeftAdjustment.DecrementCommand)
                    {
                        fittingSide = FittingSide.Left;
                    }
                    if (previewableCommand == UpDownBinauralVM.LeftAdjustment.DecrementCommand)
                    {
                        isDown = false;
                    }
                }
                if (UpDownBinauralVM.BinauralAdjustment != null)
                {
                    if (previewableCommand == UpDownBinauralVM.BinauralAdjustment.IncrementCommand
                        || previewableCommand == UpDownBinauralVM.BinauralAdjustment.DecrementCommand)
                    {
                        fittingSide = FittingSide.Binaural;
                    }
                    if (previewableCommand == UpDownBinauralVM.BinauralAdjustment.DecrementCommand)
                    {
                        isDown = false;
                    }
                }

                Dictionary<CurveInputLevel, List<FrequencyHighlightRange>> highlightRanges;
                Dictionary<string, List<int>> selectedIndices;
                Dictionary<string, List<int>> hoveredIndices;
                Dictionary<string, List<int>> weakSelectedIndices;

                var emptyList = new List<int>();

                GetCurrentHighlightRangesAndSelectedIndices(
                    out highlightRanges,
                    out selectedIndices,
                    out hoveredIndices,
                    out weakSelectedIndices);

                // True when no whole channel column is selected. Only then do the last two
                // SetSelectedAdjustmentIndices arguments carry isDown and its opposite; otherwise
                // both are false.
                bool calledFromUpDownButton = FineTuningSelectionManager.AllChannelSelectionInfos.FirstOrDefault(chanSI => chanSI.Selected) == null;

                // Selected and hovered indices are sent while previewed and replaced by empty
                // lists when preview ends. Weak-selected indices are always sent as they are.
                foreach (var kvp in selectedIndices)
                {
                    _visualCuesMediatorService?.SetSelectedAdjustmentIndices(
                        kvp.Key,
                        fittingSide,
                        FittingSide.Binaural,
                        previewableCommand.IsCommandPreviewed ? kvp.Value : emptyList,
                        calledFromUpDownButton ? isDown : false,
                        calledFromUpDownButton ? !isDown : false);
                }

                foreach (var kvp in hoveredIndices)
                {
                    _visualCuesMediatorService?.SetHoveredAdjustmentIndices(
                        kvp.Key,
                        fittingSide,
                        FittingSide.Binaural,
                        previewableCommand.IsCommandPreviewed ? kvp.Value : emptyList);
                }
                foreach (var kvp in weakSelectedIndices)
                {
                    _visualCuesMediatorService?.SetWeakSelectedAdjustmentIndices(
                        kvp.Key,
                        fittingSide,
                        FittingSide.Binaural,
                        kvp.Value);
                }

                // Release the guard taken at the start of this handler.
                SelectionInProgressRefCountMap[CurveInputLevel.Soft]--;
                SelectionInProgressRefCountMap[CurveInputLevel.Average]--;
                SelectionInProgressRefCountMap[CurveInputLevel.Loud]--;
                SelectionInProgressRefCountMap[CurveInputLevel.MaxOutput]--;
            }
        }

        /// <summary>
        /// Builds four dictionaries from the selection manager's cell lists, each with one entry
        /// per level in _curveInputLevels order: ranges keyed by level, indices by adjustment name.
        /// For cell j, Selected adds a range from LowFrequency to HighFrequency, cut to int, with
        /// the last cell ending at 8000; a hard selection adds j to the selected and weak lists;
        /// HoverSelected adds j to the hovered list. With three cells where cells 1 and 2 are
        /// selected, the result is (cell 1 Low, cell 1 High) and (cell 2 Low, 8000).
        /// </summary>
        private void GetCurrentHighlightRangesAndSelectedIndices(
            out Dictionary<CurveInputLevel, List<FrequencyHighlightRange>> highlightRanges,
            out Dictionary<string, List<int>> selectedIndices,
            out Dictionary<string, List<int>> hoveredIndices,
            out Dictionary<string, List<int>> weakSelectedIndices)
        {
            highlightRanges = new Dictionary<CurveInputLevel, List<FrequencyHighlightRange>>();
            selectedIndices = new Dictionary<string, List<int>>();
            hoveredIndices = new Dictionary<string, List<int>>();
            weakSelectedIndices = new Dictionary<string, List<int>>();

            List<List<CellSelectionInfo>> cellSelectionInfoLists = new List<List<CellSelectionInfo>> { FineTuningSelectionManager.SoftCellSelectionInfoList, FineTuningSelectionManager.AverageCellSelectionInfoList, FineTuningSelectionManager.LoudCellSelectionInfoList, FineTuningSelectionManager.MaxOutputCellSelectionInfoList };

            for (int i = 0; i < _curveInputLevels.Count; ++i)
            {
                var ranges = new List<FrequencyHighlightRange>();
                highlightRanges.Add(_curveInputLevels[i], ranges);

                var selectedIndicesUsed = new List<int>();
                selectedIndices.Add(_adjustmentNamesForEachInputLevel[i], selectedIndicesUsed);

                var hoveredIndicesUsed = new List<int>();
                hoveredIndices.Add(_adjustmentNamesForEachInputLevel[i], hoveredIndicesUsed);
                var weakSelectedIndicesUsed = new List<int>();
                weakSelectedIndices.Add(_adjustmentNamesForEachInputLevel[i], weakSelectedIndicesUsed);

                // The cell count is taken from the soft list, so the other three lists are read as
                // if they have the same length.
                int count = cellSelectionInfoLists[0].Count;
                for (int j = 0; j < count; ++j)
                {
                    CellSelectionInfo cellSelection = cellSelectionInfoLists[i][j];
                    double rangeEndFrequency = (j == count - 1) ? 8000 : cellSelection.HighFrequency;//End is either last band's end or 1 band further
                    if (cellSelection.Selected)
                    {
                        ranges.Add(new FrequencyHighlightRange((int)cellSelection.LowFrequency, (int)rangeEndFrequency));
                    }
                    if (cellSelection.IsHardSelected())
                    {
                        selectedIndicesUsed.Add(j);
                        weakSelectedIndicesUsed.Add(j);
                    }
                    if (cellSelection.HoverSelected)
                    {
                        hoveredIndicesUsed.Add(j);
                    }
                }
            }
        }

        public DualCompressionFittingViewModel DualCompressionFittingViewModel
        {
            get
            {
                return _dualCompressionFittingViewModel;
            }
            set
            {
                SetProperty(ref _dualCompressionFittingViewModel, value, nameof(DualCompressionFittingViewModel));
            }
        }

        public UpDownBinauralAdjustmentViewModel UpDownBinauralVM
        {
            get
            {
                return _upDownBinauralVM;
            }
            set
            {
                SetProperty(ref _upDownBinauralVM, value, nameof(UpDownBinauralVM));
            }
        }

        /// <summary>
        /// Called once per instrument while the up/down view model is built. It creates an
        /// adjustment bound to the current selection manager and replaces the stored one for that
        /// side, detaching and disposing the previous one. It then wires Incremented and
        /// Decremented to tracking. An instrument whose side is neither Left nor Right is not
        /// stored or wired.
        /// </summary>
        private AdjustmentInfo<int> GetUpDownAdjustment(IFittingInstrument fi)
        {
            var adj = new TableMultiUpDownAdjustment(FineTuningSelectionManager, fi, GetMecoControlsSource());

            if (fi.Side == Side.Left)
            {
                if (_mostRecentUpDownAdjustment_Left != null)
                {
                    _mostRecentUpDownAdjustment_Left.Incremented -= _mostRecentUpDownAdjustment_Left_Incremented;
                    _mostRecentUpDownAdjustment_Left.Decremented -= _mostRecentUpDownAdjustment_Left_Decremented;
                    _mostRecentUpDownAdjustment_Left.Dispose();
                }
                _mostRecentUpDownAdjustment_Left = adj;
                _mostRecentUpDownAdjustment_Left.Incremented += _mostRecentUpDownAdjustment_Left_Incremented;
                _mostRecentUpDownAdjustment_Left.Decremented += _mostRecentUpDownAdjustment_Left_Decremented;
            }
            if (fi.Side == Side.Right)
            {
                if (_mostRecentUpDownAdjustment_Right != null)
                {
                    _mostRecentUpDownAdjustment_Right.Incremented -= _mostRecentUpDownAdjustment_Right_Incremented;
                    _mostRecentUpDownAdjustment_Right.Decremented -= _mostRecentUpDownAdjustment_Right_Decremented;
                    _mostRecentUpDownAdjustment_Right.Dispose();
                }
                _mostRecentUpDownAdjustment_Right = adj;
                _mostRecentUpDownAdjustment_Right.Incremented += _mostRecentUpDownAdjustment_Right_Incremented;
                _mostRecentUpDownAdjustment_Right.Decremented += _mostRecentUpDownAdjustment_Right_Decremented;
            }

            // ColorControl session notes get a null memory index; every other kind records the
            // current preset index.
            int? memoryIndex = SessionNotesAdjustment == SessionNotesAdjustment.ColorControl ? (int?)null : fi.CurrentPresetIndex;
            return CreateAdjustmentInfo(adj, fi.CurrentPresetIndex, string.Empty,
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment, memoryIndex), true);
        }

        /// <summary>
        /// Subclasses override this to file their adjustments under a different session-notes kind.
        /// </summary>
        protected virtual SessionNotesAdjustment SessionNotesAdjustment => SessionNotesAdjustment.FineTune;

        /// <summary>
        /// Each of these four handlers only routes one direction and side into
        /// TrackIncrementDecrement.
        /// </summary>
        private void _mostRecentUpDownAdjustment_Right_Incremented(object sender, EventArgs e)
        {
            TrackIncrementDecrement(true, FittingSide.Right);
        }

        private void _mostRecentUpDownAdjustment_Left_Incremented(object sender, EventArgs e)
        {
            TrackIncrementDecrement(true, FittingSide.Left);
        }

        private void _mostRecentUpDownAdjustment_Right_Decremented(object sender, EventArgs e)
        {
            TrackIncrementDecrement(false, FittingSide.Right);
        }

        private void _mostRecentUpDownAdjustment_Left_Decremented(object sender, EventArgs e)
        {
            TrackIncrementDecrement(false, FittingSide.Left);
        }

        /// <summary>
        /// Created once through the abstract factory on first read, then cached.
        /// </summary>
        public DelegateCommand NavToSlidersCommand => _navToSlidersCommand ?? (_navToSlidersCommand = CreateNavigateToSlidersCommand());
        public DelegateCommand NavToQuickFitCommand => _navToQuickFitCommand ?? (_navToQuickFitCommand = CreateNavigateToQuickFitCommand());

        protected abstract DelegateCommand CreateNavigateToSlidersCommand();
        protected abstract DelegateCommand CreateNavigateToQuickFitCommand();

        /// <summary>
        /// Constant values for bindings. NullCommand does nothing but re-raise their change
        /// notifications, as SetActive also does.
        /// </summary>
        public bool AlwaysFalse => false;

        public bool AlwaysTrue => true;

        public DelegateCommand NullCommand => _nullCommand ?? (_nullCommand = new DelegateCommand(delegate
        {
            FireAlwaysTrueFalsePropertyChangedEvents();
        }));

        protected void FireAlwaysTrueFalsePropertyChangedEvents()
        {
            OnPropertyChanged(nameof(AlwaysFalse));
            OnPropertyChanged(nameof(AlwaysTrue));
        }

        /// <summary>
        /// Builds one tracking record for an increment or decrement: the side, the direction, and
        /// the first and last selected rows and columns. Columns are labelled with the gog header
        /// when the gog is collapsed and has a single group; otherwise they use the center
        /// frequency in invariant culture.
        /// </summary>
        private void TrackIncrementDecrement(bool increment, FittingSide side)
        {
            FineTuningTableData fineTuningTableData = new FineTuningTableData();
            fineTuningTableData.Side = (int)side;
            fineTuningTableData.ChangeDirection = increment ? "Increase" : "Decrease";

            // Multi mode means at least one whole channel column is selected. In that case the
            // rows come from the first selected column's first and last cells, and the columns run
            // from the first selected channel to the last.
            bool multi = this.FineTuningSelectionManager.AllChannelSelectionInfos.Any(chanSI => chanSI.Selected);

            // The right instrument is used when IsSideIncluded reports Right as part of side;
            // otherwise the left one.
            var fi = (side.IsSideIncluded(FittingSide.Right)) ? this.Instruments.Right : this.Instruments.Left;
            // The loop runs over this instrument's FineTuningChannels count. idxChannel indexes
            // that list, AllChannelSelectionInfos and MaxOutputCellSelectionInfoList alike.
            int numGroups = fi.VirtualHearingAid.ChannelConfiguration.FineTuningChannels.Count;

            bool dataFilledIn = false;

            // Running cursors: iLastGroupOfGog holds the running ColumnsPerGroup total, and
            // iLastGogNumberOfGroups holds the running GroupsPerGog total. When idxChannel reaches
            // the first, igOfG advances; when igOfG reaches the second, iGog advances. With
            // ColumnsPerGroup [2, 2] and GroupsPerGog [1, 1], indexes 0 and 1 stay in gog 0, and
            // index 2 moves igOfG to 1 and iGog to 1.
            int iGog = 0;
            int igOfG = 0;
            int iLastGroupOfGog = this.FineTuningSelectionManager.ColumnsPerGroup[0];
            int iLastGogNumberOfGroups = this.FineTuningSelectionManager.GroupsPerGog[0];

            for (int idxChannel = 0; idxChannel < numGroups; ++idxChannel)
            {
                if (idxChannel == iLastGroupOfGog)
                {
                    igOfG++;
                    iLastGroupOfGog += this.FineTuningSelectionManager.ColumnsPerGroup[igOfG];
                    if (igOfG == iLastGogNumberOfGroups)
                    {
                        iGog++;
                        iLastGogNumberOfGroups += this.FineTuningSelectionManager.GroupsPerGog[iGog];
                    }
                }

                IFineTuningGroupChannel currentGroup = fi.VirtualHearingAid.ChannelConfiguration.FineTuningChannels[idxChannel];

                ChannelSelectionInfo chanSelInfo = this.FineTuningSelectionManager.AllChannelSelectionInfos[idxChannel];

                if (multi)
                {
                    if (chanSelInfo.Selected)
                    {
                        string currentFreq = string.Empty;
                        if (GogsCollapsed[iGog] == true && this.FineTuningSelectionManager.GroupsPerGog[iGog] == 1)
                        {
                            currentFreq = this.FineTuningSelectionManager.GogHeaders[iGog];
                        }
                        else
                        {
                            currentFreq = chanSelInfo.CellSelectionInfos[0].CenterFrequency.ToString(CultureInfo.InvariantCulture);
                        }

                        if (!dataFilledIn)
                        {
                            fineTuningTableData.MaxRow = (chanSelInfo.CellSelectionInfos[0] as FineTuningCellSelectionInfo).CurveInputLevel.ToString();
                            fineTuningTableData.MinRow = (chanSelInfo.CellSelectionInfos[chanSelInfo.CellSelectionInfos.Count - 1] as FineTuningCellSelectionInfo).CurveInputLevel.ToString();
                            fineTuningTableData.MinCol = currentFreq;
                            dataFilledIn = true;
                        }
                        fineTuningTableData.MaxCol = currentFreq;
                    }
                }
                else
                {
                    // Single-cell mode: cells are visited in channel order, then cell order. The
                    // first selected cell sets MinRow and MinCol, and every selected cell
                    // overwrites MaxRow and MaxCol.
                    foreach (CellSelectionInfo cellSelInfo in chanSelInfo.CellSelectionInfos)
                    {
                        if (cellSelInfo.Selected)
                        {
                            string currentFreq = string.Empty;
                            if (GogsCollapsed[iGog] == true && this.FineTuningSelectionManager.GroupsPerGog[iGog] == 1)
                            {
                                currentFreq = this.FineTuningSelectionManager.GogHeaders[iGog];
                            }
                            else
                            {
                                currentFreq = cellSelInfo.CenterFrequency.ToString(CultureInfo.InvariantCulture);
                            }
                            string currentCIL = (cellSelInfo as FineTuningCellSelectionInfo).CurveInputLevel.ToString();
                            if (!dataFilledIn)
                            {
                                fineTuningTableData.MinRow = currentCIL;
                                fineTuningTableData.MinCol = currentFreq;
                                dataFilledIn = true;
                            }
                            fineTuningTableData.MaxRow = currentCIL;
                            fineTuningTableData.MaxCol = currentFreq;
                        }
                    }
                    // A selected MaxOutput cell adds a "MaxOutput" row labelled with the group's
                    // model center frequency. It sets both row fields only when no other cell has
                    // filled them yet.
                    if (this.FineTuningSelectionManager.MaxOutputCellSelectionInfoList[idxChannel].Selected)
                    {
                        string centerFreq = string.Empty;
                        if (GogsCollapsed[iGog] == true && this.FineTuningSelectionManager.GroupsPerGog[iGog] == 1)
                        {
                            centerFreq = this.FineTuningSelectionManager.GogHeaders[iGog];
                        }
                        else
                        {
                            centerFreq = currentGroup.ModelCenterFrequency.ToString(CultureInfo.InvariantCulture);
                        }

                        if (!dataFilledIn)
                        {
                            fineTuningTableData.MinRow = "MaxOutput";
                            fineTuningTableData.MaxRow = fineTuningTableData.MinRow;
                            fineTuningTableData.MinCol = centerFreq;
                            dataFilledIn = true;
                        }
                        fineTuningTableData.MaxCol = centerFreq;
                    }
                }
            }

            // Sent once per increment or decrement, with the streaming flag given at construction.
            TrackData.TrackFineTuningTableData(fineTuningTableData, IsStreaming);
        }
    }
}
