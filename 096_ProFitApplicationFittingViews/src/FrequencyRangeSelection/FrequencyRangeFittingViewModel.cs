/*
 * Builds one frequency range mapping per supported side from the instrument's channels and keeps
 * those mappings' selection in step with the visual cues mediator and with the adjustment view
 * models derived from it. Selection or preview changes in a mapping reach the FRM handlers. These
 * push selected ranges to the controller, redraw contiguous highlight spans and, when active, call
 * the subclass hooks. Mediator updates flow the other way and select ranges by index. Re-entrancy
 * flags and _ignoreFrequencyUpdatedEvent keep these two directions from echoing into each other.
 * Per-range modeling data is rebuilt from subclass factories when the model or side changes or the
 * view becomes active.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.FrequencyRangeSelection
{
    /// <summary>
    /// A dependency VMs that are tied to a a selected frequency range need to interact with this class through inheritance.
    /// This only becomes relevent during the existance of individual controls for each adjutment <see cref="DetailedUpDownFittingViewModel"/>.
    /// </summary>
    public abstract class FrequencyRangeFittingViewModel : AdjustmentFittingViewModel, IDisposable
    {
        protected IVisualCuesMediatorService VisualCuesServiceProvider { get; }
        protected ICurrentSideProvider CurrentSideProvider { get; }
        /// <summary>
        /// Set when a mediator update pushes a selection back into a mapping without forcing a
        /// view; the next FRM handler clears it and skips its usual controller push and highlight
        /// redraw.
        /// </summary>
        protected bool _ignoreFrequencyUpdatedEvent = false;

        /// <summary>
        /// True only while ForceSelectedAdvancedView runs, so mediator updates raised from inside
        /// that call are ignored.
        /// </summary>
        private bool _in_progress_ForceSelectedAdvancedView;
        /// <summary>
        /// True while highlight spans are being sent to the mediator; every handler returns at once
        /// while it is set, so the events that highlighting may raise don't recurse.
        /// </summary>
        private bool _in_progress_RefreshVCMHighlightRanges;

        /// <summary>
        /// Buckets for channels, chosen by comparing a channel's model center frequency with the
        /// upper edges of the fine-tuning channels; the four non-None values become a mapping's
        /// groups, in this order.
        /// </summary>
        private enum FrequencyRangeGroupType
        {
            None = 0,
            LowFrequency = 1,
            MidFrequency = 2,
            HighFrequency = 3,
            UltraHighFrequency = 4,
        }

        /// <summary>
        /// Called only when the view is active and the current preset is enabled, after a selection
        /// or preview change, so the subclass can rebuild adjustments for the new ranges.
        /// </summary>
        protected abstract void RefreshFrequencyRangeDependentAdjustmentContexts();

        protected abstract Dictionary<string, UpDownBinauralAdjustmentViewModel> UpDownContextDictionary { get; }

        /// <summary>
        /// Read by RefreshModelingLabels from this base constructor, so a subclass override runs
        /// before the subclass constructor body and must not depend on fields that body sets.
        /// </summary>
        protected abstract IEnumerable<IModelingDataFactory> ModelingDataFactories { get; }

        protected FrequencyRangeFittingViewModel(
            IVisualCuesMediatorService visualCuesMediatorService, IFittingViewModelContext context, FineTuningAdjustmentSettings adjustmentSettings)
            : base(context)
        {
            // Must be set before anything below reads the active side.
            CurrentSideProvider = context.CurrentSideProvider;

            FrequencyRangeMappingPair = new Pair<FrequencyRangeMapping>();
            // Only sides in the supported set get a mapping; an unsupported side's slot in the
            // pair is not assigned here.
            foreach (Side side in adjustmentSettings.SupportedSide.GetDormerex2SingleSideIterator())
            {
                var currentFI = GetInstrument(side);
                var FRM = CreateFrequencyRangeMapping(currentFI);
                FRM.SelectedFrequencyRangesChanged += FRM_OnSelectedRangesChanged;
                FRM.SelectionPreviewedFrequencyRangesChanged += FRM_OnPreviewedRangesChanged;
                FrequencyRangeMappingPair[side] = FRM;
            }

            // The grid view model is handed the same pair, so selections made in the grid raise
            // the handlers subscribed above.
            FrequencyRangeSelectionGridViewModel = new FrequencyRangeSelectionGridViewModel(FrequencyRangeMappingPair, this, CurrentSideProvider);

            // The mediator may be null; later uses either check for null or use null-conditional
            // calls.
            VisualCuesServiceProvider = visualCuesMediatorService;
            if (VisualCuesServiceProvider != null)
            {
                VisualCuesServiceProvider.VisualCuesMediatorUpdated += VCM_OnSelectedAdjustmentsChanged;
            }

            RefreshModelingLabels();
        }

        /// <summary>
        /// Always passes true; Dispose(bool) does the same work whatever the flag is.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Unhooks and disposes each mapping, skipping null slots, then detaches from the mediator.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            foreach (var frequencyRangeMapping in FrequencyRangeMappingPair)
            {
                if (frequencyRangeMapping != null)
                {
                    frequencyRangeMapping.SelectedFrequencyRangesChanged -= FRM_OnSelectedRangesChanged;
                    frequencyRangeMapping.SelectionPreviewedFrequencyRangesChanged -= FRM_OnPreviewedRangesChanged;
                    frequencyRangeMapping.Dispose();
                }
            }

            if (VisualCuesServiceProvider != null)
            {
                VisualCuesServiceProvider.VisualCuesMediatorUpdated -= VCM_OnSelectedAdjustmentsChanged;
            }
        }

        /// <summary>
        /// Merges consecutive selected or previewed ranges of the active side, in enumeration
        /// order, into one span from the first range's Min to the last range's Max. For example,
        /// with ranges 0–250, 250–500, 500–1000 and 1000–2000 where the first two and the last are
        /// marked, the result is (0, 500) and (1000, ProductBandwidth).
        /// </summary>
        private List<FrequencyHighlightRange> GetFrequencyRangesToHighlight()
        {
            List<FrequencyHighlightRange> frequencyHighlightRanges = new List<FrequencyHighlightRange>();

            // -1 means no span is open.
            int currentStart = -1;
            int currentEnd = -1;
            foreach (FrequencyRange range in FrequencyRangeMappingPair[GetActiveFrequencyRangeMappingSide()].FrequencyRanges)
            {
                if (range.IsSelected || range.IsSelectionPreviewed)
                {
                    if (currentStart < 0)
                    {
                        currentStart = range.Min;
                    }

                    // Extended on every marked range, so the span ends at the last consecutive
                    // marked range.
                    currentEnd = range.Max;
                }
                else if (currentStart >= 0)
                {
                    // An unmarked range closes the open span.
                    frequencyHighlightRanges.Add(new FrequencyHighlightRange(currentStart, currentEnd));
                    currentStart = -1;
                }
            }

            // Handle range that goes off the end of the GUI grid using the upper limit of the hearing aid.
            if (currentStart >= 0)
            {
                // A run that reaches the last range closes at the instrument's ProductBandwidth
                // rather than at that range's Max. A run whose start is 0 is closed here too,
                // since this test is >= 0.
                int upperLimit = GetACurrentFittingInstrument().ProductBandwidth;
                frequencyHighlightRanges.Add(new FrequencyHighlightRange(currentStart, upperLimit));
                currentStart = -1;
            }

            return frequencyHighlightRanges;
        }

        /// <summary>
        /// Sends only the selected ranges, not the previewed ones, of the active side; does nothing
        /// when there is no mediator.
        /// </summary>
        private void UpdateSelectedFrequenciesToFittingController()
        {
            List<FrequencyRange> frequencyRanges = FrequencyRangeMappingPair[GetActiveFrequencyRangeMappingSide()].FrequencyRanges.Where(r => r.IsSelected).ToList();
            VisualCuesServiceProvider?.StoreSelectedFrequencyRangesToController(frequencyRanges);
        }

        /// <summary>
        /// In binaural mode this returns the side with fewer ranges, Left on a tie (16 left and 20
        /// right gives Left), and reads both mappings, so both must exist. Otherwise the current
        /// side is converted through ForceMonaural with Side.Right as the argument.
        /// </summary>
        protected Side GetActiveFrequencyRangeMappingSide()
        {
            if (CurrentSideProvider.CurrentSide == FittingSide.Binaural)
            {
                if (FrequencyRangeMappingPair.Left.FrequencyRanges.Count() <= FrequencyRangeMappingPair.Right.FrequencyRanges.Count())
                {
                    return Side.Left;
                }

                return Side.Right;
            }

            return CurrentSideProvider.CurrentSide.ForceMonaural(Side.Right);
        }

        private void VCM_OnSelectedAdjustmentsChanged(object sender, VisualCuesUpdatedEventArgs e)
        {
            if (_in_progress_RefreshVCMHighlightRanges)
            {
                return;
            }

            if (_in_progress_ForceSelectedAdvancedView)
            {
                return;
            }

            Side activeSide = GetActiveFrequencyRangeMappingSide();
            // The mediator keeps indices per side; only the active side's list is used.
            List<int> selectedIndices = e.SelectedIndices[activeSide.ToFittingSide()];
            if (selectedIndices.Count > 0)
            {
                // When the curve level is not Offset and a source side is known, the advanced view
                // is switched first and the ranges are then selected, but only if every index
                // fits. For example, with 12 ranges, indices {3, 12} select nothing.
                if ((e.CurveInputLevel != CurveInputLevel.Offset) && (e.SetFromSide != FittingSide.None))
                {
                    _in_progress_ForceSelectedAdvancedView = true;
                    ForceSelectedAdvancedView(e.CurveInputLevel);
                    _in_progress_ForceSelectedAdvancedView = false;

                    FrequencyRangeMapping frequencyRangeMapping = FrequencyRangeMappingPair[activeSide];
                    if (frequencyRangeMapping.FrequencyRanges.Count() > selectedIndices.Max())
                    {
                        List<FrequencyRange> selectedFrequencyRanges = new List<FrequencyRange>();
                        foreach (int index in selectedIndices)
                        {
                            // ElementAt maps each mediator index to the range at that position in
                            // the mapping's enumeration.
                            selectedFrequencyRanges.Add(frequencyRangeMapping.FrequencyRanges.ElementAt(index));
                        }

                        frequencyRangeMapping.SelectFrequencyRanges(selectedFrequencyRanges);
                    }
                }
                else
                {
                    // Marks the selection change raised by SelectFrequencyRanges below so it is
                    // not pushed back to the mediator; if every index is dropped, no event
                    // consumes the flag and it stays set until the next mapping event.
                    _ignoreFrequencyUpdatedEvent = true;

                    ////  Handle the case where the number of available frequency ranges has changed, but the VCMs haven't had the opportunity to recalculate.
                    FrequencyRangeMapping frequencyRangeMapping = FrequencyRangeMappingPair[activeSide];
                    // Indices past the current range count are dropped instead of rejecting the
                    // whole set; the query is lazy and runs again for Count and for
                    // SelectFrequencyRanges.
                    IEnumerable<FrequencyRange> selectedFrequencyRanges = selectedIndices.Where(selectedIndex => selectedIndex < frequencyRangeMapping.FrequencyRanges.Count()).
                        Select(selectedIndex => frequencyRangeMapping.FrequencyRanges.ElementAt(selectedIndex));
                    if (selectedFrequencyRanges.Count() > 0)
                    {
                        frequencyRangeMapping.SelectFrequencyRanges(selectedFrequencyRanges);
                    }
                }
            }
        }

        /// <summary>
        /// When the ignore flag is set, only the hover hook runs. Otherwise nothing happens unless
        /// the current preset is enabled; then the subclass refresh and hover hook run if active,
        /// multicurve highlighting resets to Offset, and spans are redrawn.
        /// </summary>
        private void FRM_OnPreviewedRangesChanged(object sender, EventArgs e)
        {
            if (_in_progress_RefreshVCMHighlightRanges)
            {
                return;
            }

            if (_ignoreFrequencyUpdatedEvent)
            {
                _ignoreFrequencyUpdatedEvent = false;
                OnHoveredFrequencyRangesChanged();
                return;
            }

            if (GetACurrentFittingInstrument().IsCurrentPresetEnabled())
            {
                if (IsActive)
                {
                    RefreshFrequencyRangeDependentAdjustmentContexts();
                    OnHoveredFrequencyRangesChanged();
                }

                if (VisualCuesServiceProvider?.ShowingMulticurve == true)
                {
                    VisualCuesServiceProvider.SetFullyHighlightedCurves(CurveInputLevel.Offset);
                }

                RefreshVCMHighlightRanges();
            }
        }

        /// <summary>
        /// Unlike the preview handler, this pushes the selection to the controller and redraws
        /// spans before checking the preset, so those two steps happen even when the preset is
        /// disabled.
        /// </summary>
        private void FRM_OnSelectedRangesChanged(object sender, EventArgs e)
        {
            if (_in_progress_RefreshVCMHighlightRanges)
            {
                return;
            }

            if (_ignoreFrequencyUpdatedEvent)
            {
                _ignoreFrequencyUpdatedEvent = false;
                return;
            }

            UpdateSelectedFrequenciesToFittingController();
            RefreshVCMHighlightRanges();
            if (GetACurrentFittingInstrument().IsCurrentPresetEnabled())
            {
                if (IsActive)
                {
                    RefreshFrequencyRangeDependentAdjustmentContexts();
                    OnSelectedFrequencyRangesChanged();
                }

                if (VisualCuesServiceProvider?.ShowingMulticurve == true)
                {
                    VisualCuesServiceProvider.SetFullyHighlightedCurves(CurveInputLevel.Offset);
                }
            }
        }

        /// <summary>
        /// Empty default; runs after the subclass refresh when the view is active and the preset is
        /// enabled.
        /// </summary>
        protected virtual void OnSelectedFrequencyRangesChanged()
        {
        }

        /// <summary>
        /// Empty default; also runs when an echoed mediator selection is swallowed, whether or not
        /// the view is active.
        /// </summary>
        protected virtual void OnHoveredFrequencyRangesChanged()
        {
        }

        private FrequencyRangeMapping CreateFrequencyRangeMapping(IFittingInstrument fi)
        {
            IChannelConfiguration channelConfiguration = fi.VirtualHearingAid.ChannelConfiguration;
            // Upper edges of the fine-tuning channels, in their given order, serve as group
            // boundaries.
            IReadOnlyList<int> groupBoundaries = channelConfiguration.FineTuningChannels.Select(subGroup => subGroup.HighFrequency).ToList();
            Dictionary<FrequencyRangeGroupType, List<FrequencyRange>> separateGroups = new Dictionary<FrequencyRangeGroupType, List<FrequencyRange>>()
            {
                [FrequencyRangeGroupType.LowFrequency] = new List<FrequencyRange>(),
                [FrequencyRangeGroupType.MidFrequency] = new List<FrequencyRange>(),
                [FrequencyRangeGroupType.HighFrequency] = new List<FrequencyRange>(),
                [FrequencyRangeGroupType.UltraHighFrequency] = new List<FrequencyRange>(),
                [FrequencyRangeGroupType.None] = new List<FrequencyRange>(),
            };

            // Each product channel becomes a range whose Index is its position in the channel list
            // and whose Center is the display center frequency.
            for (int index = 0; index < channelConfiguration.MecoProductChannels.Count; index++)
            {
                IChannel channel = channelConfiguration.MecoProductChannels[index];
                var range = new FrequencyRange(index, channel.LowFrequency, channel.DisplayCenterFrequency, channel.HighFrequency);
                var group = DetermineFrequencyRangeGroup(channel, groupBoundaries);

                separateGroups[group].Add(range);
            }

            // The None bucket is not passed to the mapping; the groups are ordered low, mid, high,
            // ultra-high with translated names, and ranges keep channel order within each group.
            return new FrequencyRangeMapping(new List<FrequencyRangeGroup>()
            {
                new FrequencyRangeGroup(UITranslator.GetString(ProFitStringKeys.Adjustment_Control_Candence_Range_Low), separateGroups[FrequencyRangeGroupType.LowFrequency]),
                new FrequencyRangeGroup(UITranslator.GetString(ProFitStringKeys.Adjustment_Control_Candence_Range_Mid), separateGroups[FrequencyRangeGroupType.MidFrequency]),
                new FrequencyRangeGroup(UITranslator.GetString(ProFitStringKeys.Adjustment_Control_Candence_Range_High), separateGroups[FrequencyRangeGroupType.HighFrequency]),
                new FrequencyRangeGroup(UITranslator.GetString(ProFitStringKeys.Adjustment_Control_Candence_Range_Ultra_High), separateGroups[FrequencyRangeGroupType.UltraHighFrequency]),
            }.ToArray());

        }

        /// <summary>
        /// Uses ModelCenterFrequency, not the display center stored in the range. With boundaries
        /// [1000, 3000, 6000], centers 800, 2000, 4000 and 7000 map to Low, Mid, High and
        /// UltraHigh. With no boundaries every channel is UltraHigh, and boundaries after the third
        /// are ignored.
        /// </summary>
        private FrequencyRangeGroupType DetermineFrequencyRangeGroup(IChannel channel, IReadOnlyList<int> groupBoundaries)
        {
            if (groupBoundaries.Any() && channel.ModelCenterFrequency < groupBoundaries.First())
            {
                return FrequencyRangeGroupType.LowFrequency;
            }

            if (groupBoundaries.Count > 1 && channel.ModelCenterFrequency < groupBoundaries[1])
            {
                return FrequencyRangeGroupType.MidFrequency;
            }

            if (groupBoundaries.Count > 2 && channel.ModelCenterFrequency < groupBoundaries[2])
            {
                return FrequencyRangeGroupType.HighFrequency;
            }

            return FrequencyRangeGroupType.UltraHighFrequency;
        }

        public IEnumerable<int> GetSelectedFrequencyRangeIndices()
        {
            // Lazy: the active side and the selection are read when the caller enumerates, not
            // when this is called.
            return FrequencyRangeMappingPair[GetActiveFrequencyRangeMappingSide()].FrequencyRanges.Where(r => r.IsSelected).Select(r => r.Index);
        }

        public FrequencyRangeSelectionGridViewModel FrequencyRangeSelectionGridViewModel { get; }

        public Pair<FrequencyRangeMapping> FrequencyRangeMappingPair { get; }

        /// <summary>
        /// This will track the selected frequencies across setting changes
        /// </summary>
        protected List<int> SelectedFrequencies
        {
            get
            {
                // Returns a snapshot list, so later selection changes don't alter a list already
                // returned.
                return FrequencyRangeMappingPair[GetActiveFrequencyRangeMappingSide()]
                    .FrequencyRanges.Where(range => range.IsSelected).Select(range => range.Index).ToList();
            }
        }

        protected List<int> PreviewedFrequencies
        {
            get
            {
                // Same snapshot rule as SelectedFrequencies, but for ranges under selection
                // preview.
                return FrequencyRangeMappingPair[GetActiveFrequencyRangeMappingSide()].FrequencyRanges.Where(range => range.IsSelectionPreviewed).Select(range => range.Index).ToList();
            }
        }

        protected override void LeftFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            // The base handler runs first; modeling is rebuilt only when the model itself changed.
            base.LeftFI_FittingDataChanged(sender, e);

            if (e.ModelChanged)
            {
                RefreshLeftModeling();
            }
        }

        protected override void RightFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            base.RightFI_FittingDataChanged(sender, e);

            if (e.ModelChanged)
            {
                RefreshRightModeling();
            }
        }

        protected void RefreshAllModeling()
        {
            RefreshLeftModeling();
            RefreshRightModeling();
        }

        /// <summary>
        /// Sides outside the pair's supported set are skipped, since they have no mapping.
        /// </summary>
        private void RefreshModeling(Side side)
        {
            if (!FrequencyRangeMappingPair.SupportedSide.IsSideIncluded(side))
            {
                return;
            }

            // A side that is not current, or any side while the view is inactive, gets its
            // Modeling set to null, which clears data that isn't shown.
            var isCurrentSide = CurrentSideProvider.CurrentSide.IsSideIncluded(side) && IsActive;

            foreach (var frequencyRange in FrequencyRangeMappingPair[side].FrequencyRanges)
            {
                if (side == Side.Left)
                {
                    frequencyRange.Modeling = isCurrentSide ? CreateModelingData(LeftFI, frequencyRange) : null;
                }

                if (side == Side.Right)
                {
                    frequencyRange.Modeling = isCurrentSide ? CreateModelingData(RightFI, frequencyRange) : null;
                }

                RefreshModelingLabels();
            }
        }

        protected virtual void RefreshLeftModeling()
        {
            RefreshModeling(Side.Left);
        }

        protected virtual void RefreshRightModeling()
        {
            RefreshModeling(Side.Right);
        }

        /// <summary>
        /// The flag both stops re-entry here and makes every event handler return while highlights
        /// are sent; multicurve and standard views use different mediator calls.
        /// </summary>
        protected void RefreshVCMHighlightRanges()
        {
            if (_in_progress_RefreshVCMHighlightRanges)
            {
                return;
            }

            _in_progress_RefreshVCMHighlightRanges = true;
            List<FrequencyHighlightRange> FrequenciesToHighlight = GetFrequencyRangesToHighlight();
            if (VisualCuesServiceProvider?.ShowingMulticurve == true)
            {
                VisualCuesServiceProvider.HighlightMulticurveFrequencyRanges(FrequenciesToHighlight);
            }
            else
            {
                VisualCuesServiceProvider?.HighlightStandardCurveFrequencyRanges(FrequenciesToHighlight);
            }
            _in_progress_RefreshVCMHighlightRanges = false;
        }

        /// <summary>
        /// Uses the same inclusion filter as CreateModelingData, so the labels line up with each
        /// range's modeling entries in factory order.
        /// </summary>
        protected void RefreshModelingLabels()
        {
            var labels = new List<FrequencyRangeSelectionGridViewModel.TextAndToolTip>();
            foreach (var modelingDataFactory in ModelingDataFactories)
            {
                if (OverrideModelingDataInclusion(modelingDataFactory))
                {
                    labels.Add(modelingDataFactory.TextAndToolTip);
                }
            }

            FrequencyRangeSelectionGridViewModel.ModelingLabels = labels;
        }

        /// <summary>
        /// Returns null when the instrument has no virtual hearing aid; otherwise one entry per
        /// included factory, in factory order.
        /// </summary>
        private IEnumerable<ModelingData> CreateModelingData(IFittingInstrument fi, FrequencyRange range)
        {
            if (fi.VirtualHearingAid == null)
            {
                return null;
            }

            List<ModelingData> outputCollection = new List<ModelingData> { };
            foreach (var factory in ModelingDataFactories)
            {
                if (OverrideModelingDataInclusion(factory))
                {
                    var modelingData = factory.CreateModelingData(fi, range);
                    outputCollection.Add(modelingData);
                }
            }

            return outputCollection;
        }


        /// <summary>
        /// Bound in SetActive and unbound in SetInactive, so side changes are followed only while
        /// active.
        /// </summary>
        private void BindToCurrentSideChanged()
        {
            var sideProvider = CurrentSideProvider;
            if (sideProvider != null)
            {
                sideProvider.CurrentSideChanged += CurrentSideProvider_CurrentSideChanged;
            }
        }

        private void UnBindFromCurrentSideChanged()
        {
            var sideProvider = CurrentSideProvider;
            if (sideProvider != null)
            {
                sideProvider.CurrentSideChanged -= CurrentSideProvider_CurrentSideChanged;
            }
        }

        private void CurrentSideProvider_CurrentSideChanged(object sender, EventArgs e)
        {
            // Raising the CurrentSide notification goes through the OnPropertyChanged override,
            // which already calls RefreshAllModeling before the explicit call below.
            OnPropertyChanged(nameof(CurrentSide));
            RefreshAllModeling();
        }

        /// <summary>
        /// The default includes a factory only when it reports itself active; subclasses can
        /// override this to include or exclude it regardless.
        /// </summary>
        protected virtual bool OverrideModelingDataInclusion(IModelingDataFactory factory)
        {
            return factory.IsActive;
        }

        /// <summary>
        /// Empty default; called from the mediator handler with the re-entrancy flag set.
        /// </summary>
        public virtual void ForceSelectedAdvancedView(CurveInputLevel cil)
        {
        }

        /// <summary>
        /// Always disposes the old view model, so callers must replace their reference with the
        /// return value, which is null while inactive.
        /// </summary>
        protected UpDownBinauralAdjustmentViewModel RefreshAdjustmentViewModel(
            string adjustmentNameForToolTip,
            UpDownBinauralAdjustmentViewModel binauralAdjustmentVM,
            GetUpDownAdjustmentByIndex getAdjustment,
            IEnumerable<int> selectedIndices)
        {
            if (binauralAdjustmentVM != null)
            {
                binauralAdjustmentVM.Dispose();
            }

            if (!IsActive)
            {
                return null;
            }


            return CreateBinauralAdjustmentViewModel(adjustmentNameForToolTip, getAdjustment, selectedIndices);
        }

        /// <summary>
        /// Builds a per-side view model for each side in CurrentSide. It returns null when neither
        /// side has any adjustment, and adds the combined view model only when both sides have one.
        /// </summary>
        protected UpDownBinauralAdjustmentViewModel CreateBinauralAdjustmentViewModel(
            string adjustmentNameForToolTip, GetUpDownAdjustmentByIndex getAdjustment, IEnumerable<int> selectedIndices)
        {
            var sideHelper = new SideHelper(CurrentSide);

            IUpDownAdjustmentViewModel left = null;
            if (sideHelper.IsSideIncluded(FittingSide.Left))
            {
                left = CreateUpDownAdjustmentViewModel(LeftFI, adjustmentNameForToolTip, getAdjustment, selectedIndices);
            }

            IUpDownAdjustmentViewModel right = null;
            if (sideHelper.IsSideIncluded(FittingSide.Right))
            {
                right = CreateUpDownAdjustmentViewModel(RightFI, adjustmentNameForToolTip, getAdjustment, selectedIndices);
            }

            if (right == null && left == null)
            {
                return null;
            }

            UpDownBinauralAdjustmentViewModel binauralVM = new UpDownBinauralAdjustmentViewModel();
            binauralVM.LeftAdjustment = left;
            binauralVM.RightAdjustment = right;
            if (right != null && left != null)
            {
                binauralVM.BinauralAdjustment = new LeftRightCombinedUpDownAdjustmentViewModel(EventTransactionManager, new Pair<IUpDownAdjustmentViewModel>(left, right));
            }

            return binauralVM;
        }

        internal IUpDownAdjustmentViewModel CreateUpDownAdjustmentViewModel(
            IFittingInstrument fi, string adjustmentNameForToolTip, GetUpDownAdjustmentByIndex getAdjustment, IEnumerable<int> selectedIndices)
        {
            // Lazy, so getAdjustment runs once per index for Any and again for ToList.
            IEnumerable<AdjustmentInfo<int>> selectedAdjustmentInfos = selectedIndices.Select(i => getAdjustment(fi, i));
            // A view model is built only if at least one index yields a non-null adjustment; the
            // environments adjustment comes from the instrument's current preset.
            if (selectedAdjustmentInfos.Any(adj => adj.Adjustment != null))
            {
                IAdjustment<EnvironmentName> environmentsAdjustment = fi.VirtualHearingAid.GetEnvironmentsAdjustment(fi.CurrentPresetIndex);
                return new UpDownAdjustmentViewModelFactory<int>().CreateUpDownAdjustmentViewModel(fi, selectedAdjustmentInfos.ToList(), adjustmentNameForToolTip, null, environmentsAdjustment);
            }

            return null;
        }

        protected override void SetActive()
        {
            // Modeling is rebuilt and side changes are bound before the base activation runs.
            RefreshAllModeling();
            BindToCurrentSideChanged();

            base.SetActive();
        }

        protected override void SetInactive()
        {
            // Stores the current selection to the controller before unbinding from side changes.
            UpdateSelectedFrequenciesToFittingController();
            UnBindFromCurrentSideChanged();

            base.SetInactive();
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Any CurrentSide notification, from this class or a subclass, rebuilds modeling for
            // both sides.
            if (propertyName == nameof(CurrentSide))
            {
                RefreshAllModeling();
            }
        }

        /// <summary>
        /// Each factory supplies one label and one ModelingData per range; IsActive feeds the
        /// default inclusion test.
        /// </summary>
        protected interface IModelingDataFactory
        {
            bool IsActive { get; }

            FrequencyRangeSelectionGridViewModel.TextAndToolTip TextAndToolTip { get; }

            ModelingData CreateModelingData(IFittingInstrument fi, FrequencyRange range);
        }
    }
}
