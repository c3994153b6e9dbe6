using System;
using System.Collections.Generic;
using System.Windows;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Meco;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.TableView;
using static ProFit.Application.FittingViews.TableView.LassoTracker;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System.Linq;
using PRINOZO.Common.EAModel;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FineTuning.TablesView {
    /// <summary>
    /// A ViewModel that is used for both the MECO and MAXC dual compression tables and charts views.
    /// The reason for having both in the same ViewModel is so the hover/selected states can be kept in sync
    /// between the tables view and the charts view as well as keeping track of whether the CR/MPO rows are
    /// open or closed.
    /// </summary>
    public abstract class DualCompressionFittingViewModel : AdjustmentFittingViewModel, ILassoGroupMonitor, IDisposable
    {
        #region Fields
        private bool _leftSideIsEnabled;
        private bool _rightSideIsEnabled;
        private CurveInputLevel _inputLevelOfCurrentLasso;
        private FrameworkElement _shiftAnchor;
        private IEnumerable<object> _rightSelectedCellsForUpDownButton;
        private IEnumerable<object> _leftSelectedCellsForUpDownButton;
        private bool _allGainCellsSelected;
        private bool _allGainCellsSelectedHoverOnly;
        private bool _allLoudCellsSelected;
        private bool _allLoudCellsSelectedHoverOnly;
        private bool _allAverageCellsSelected;
        private bool _allAverageCellsSelectedHoverOnly;
        private bool _allSoftCellsSelected;
        private bool _allSoftCellsSelectedHoverOnly;
        private bool _allMaxOutputCellsSelected;
        private bool _allMaxOutputCellsSelectedHoverOnly;
        private bool _atLeastOneLoudCellSelected;
        private bool _atLeastOneAverageCellSelected;
        private bool _atLeastOneSoftCellSelected;
        private bool _atLeastOneMaxOutputCellSelected;
        #endregion

        /// <summary>
        /// Implementor of this class needs to return the MecoControlsSource they need for their scenario.
        /// </summary>
        /// <returns>A subclass of MecoModelInputSource.</returns>
        protected abstract MecoModelInputSource GetMecoControlsSource();

        /// <summary>
        /// Implementor of this class needs to return the subclass of IResponseSpectrums they need for their scenario.
        /// </summary>
        /// <returns>A subclass of IResponseSpectrums.</returns>
        protected abstract IResponseSpectrums GetResponseSpectrums(IFittingInstrument fi);

        /// <summary>
        /// Implementor of this class needs to return the subclass of IModelGainSpectrums they need for their scenario.
        /// </summary>
        /// <returns>A subclass of IModelGainSpectrums.</returns>
        protected abstract IModelGainSpectrums GetMaxOutputSinusoidSpectrums(IFittingInstrument fi);

        #region Public Properties
        public FineTuningTablesViewModel ParentViewModel { get; }

        public FineTuningSelectionManager FineTuningSelectionManager { get; }

        public UpDownBinauralAdjustmentViewModel UpDownBinauralAdjustmentViewModel { get; private set; }

        protected bool IsStreaming { get; }
        #endregion Public Properties

        #region Constructor
        protected DualCompressionFittingViewModel(FineTuningTablesViewModel parentVM, UpDownBinauralAdjustmentViewModel upDownBinauralAdjustmentViewModel, FineTuningSelectionManager fineTuningSelectionManager, bool isStreaming) : base(parentVM.ViewModelContext)
        {
            ParentViewModel = parentVM;
            FineTuningSelectionManager = fineTuningSelectionManager;
            UpDownBinauralAdjustmentViewModel = upDownBinauralAdjustmentViewModel;
            // The order matters: channels, then channel groups (which read channel labels), then
            // gogs (which link channel groups), then rows.
            CreateChannels(FineTuningSelectionManager);
            CreateChannelGroups(FineTuningSelectionManager);
            CreateGogs(FineTuningSelectionManager);
            CreateInputLevels(FineTuningSelectionManager);
            // IsStreaming is set after the create calls. Nothing in those calls reads it, and it
            // is only used later for tracking.
            IsStreaming = isStreaming;
        }
        #endregion Constructor

        #region IDisposable
        public bool IsDedicatedMusic => ParentViewModel.IsDedicatedMusic;

        /// <summary>
        /// Performs app-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// <para />
        /// This implements IDisposable.Dispose() for cleanup purposes.
        /// </summary>
        public void Dispose()
        {
            // Dispose all FineTuningInputLevel instances
            foreach (var list in new List<FineTuningInputLevel>?[] { LeftInputLevels, RightInputLevels })
            {
                // A side that was never set up has a null list, which is why each list is checked
                // before disposal.
                if (list is not null)
                {
                    foreach (var item in list)
                    {
                        // Only cells that implement IDisposable are disposed. Placeholder entries
                        // are skipped.
                        foreach (var disposableCell in item.Cells.OfType<IDisposable>())
                        {
                            disposableCell.Dispose();
                        }
                        foreach (var disposableCell in item.GroupCells.OfType<IDisposable>())
                        {
                            disposableCell.Dispose();
                        }
                    }
                }
            }

            // Dispose all Channel instances
            foreach (var list in new List<Channel>?[] { LeftChannels, RightChannels })
            {
                if (list is not null)
                {
                    foreach (var item in list)
                    {
                        item.Dispose();
                    }
                }
            }

            // Dispose all ChannelGroup instances
            foreach (var list in new List<ChannelGroup>?[] { LeftChannelGroups, RightChannelGroups })
            {
                if (list is not null)
                {
                    foreach (var item in list)
                    {
                        item.Dispose();
                    }
                }
            }

            // Dispose all Gog instances
            foreach (var list in new List<Gog>?[] { LeftGogs, RightGogs })
            {
                if (list is not null)
                {
                    foreach (var item in list)
                    {
                        item.Dispose();
                    }
                }
            }
        }
        #endregion IDisposable

        #region Public Properties
        public bool LeftSideIsEnabled
        {
            get => _leftSideIsEnabled;
            set => SetProperty(ref _leftSideIsEnabled, value);
        }

        public bool RightSideIsEnabled
        {
            get => _rightSideIsEnabled;
            set => SetProperty(ref _rightSideIsEnabled, value);
        }

        private bool _areRowButtonsEnabled = true;
        public bool AreRowButtonsEnabled
        {
            get => _areRowButtonsEnabled;
            set => SetProperty(ref _areRowButtonsEnabled, value);
        }

        #endregion Public Properties

        #region Public Functions

        /// <summary>
        /// Update whether the left and right side is editable (based on preset enabling or binaural compatibility)
        /// </summary>
        public void UpdateIsSideEnabled()
        {
            foreach (var singleSide in GetSupportedAndCompatibleSideFromCurrentSide().GetDormerex2SingleSideIterator())
            {
                IFittingInstrument fi = GetInstrument(singleSide);

                // A disabled preset turns a side off even when CurrentSide includes it.
                if (singleSide == Side.Left)
                {
                    // Both the Binaural mode and the Selected Preset mode can disable a side
                    if (!PresetUtils.IsPresetEnabled(fi.VirtualHearingAid, fi.CurrentPresetIndex))
                    {
                        //Current program is disable so both sides are disabled
                        LeftSideIsEnabled = false;
                    }
                    else
                    {
                        LeftSideIsEnabled = FittingSideExtensions.IsSideIncluded(CurrentSide, singleSide.ToFittingSide());
                    }
                }

                if (singleSide == Side.Right)
                {
                    // Both the Binaural mode and the Selected Preset mode can disable a side
                    if (!PresetUtils.IsPresetEnabled(fi.VirtualHearingAid, fi.CurrentPresetIndex))
                    {
                        //Current program is disable so both sides are disabled
                        RightSideIsEnabled = false;
                    }
                    else
                    {
                        RightSideIsEnabled = FittingSideExtensions.IsSideIncluded(CurrentSide, singleSide.ToFittingSide());
                    }
                }
            }

            // The row buttons stay enabled while at least one side is editable.
            AreRowButtonsEnabled = LeftSideIsEnabled || RightSideIsEnabled;
        }

        /// <summary>
        /// Updates either the left-side input level cells or the right-side input level cells
        /// based on the current settings in the respective MecoControls object for each side.
        /// </summary>
        /// <param name="side">The side for which to take the refreshed MECO values, either Left or Right.</param>
        public void UpdateTablesWithModelData(FittingSide side)
        {
            foreach (var singleSide in side.GetSingleSideIterator())
            {
                // A side that is requested but not currently supported and compatible is skipped,
                // so its cells keep their old values.
                if (GetSupportedAndCompatibleSideFromCurrentSide().IsSideIncluded(singleSide))
                {
                    var fi = Instruments[singleSide];

                    var mecoControls = fi.GetMecoControls(GetMecoControlsSource());
                    var responseSpectrums = GetResponseSpectrums(fi);
                    var maxOutputSpectrums = GetMaxOutputSinusoidSpectrums(fi);

                    var inputLevelModels = singleSide == FittingSide.Left ? LeftInputLevels : RightInputLevels;

                    Spectrum spectrum;
                    FineTuningInputLevel inputLevel;

                    // Update the table with data from POR
                    if (responseSpectrums is not null)
                    {
                        inputLevel = inputLevelModels.FirstOrDefault(l => l.CurveInputLevel == CurveInputLevel.Soft);
                        if (inputLevel is not null)
                        {
                            spectrum = responseSpectrums.SoftSpectrum;
                            RefreshInputLevelModel(mecoControls, inputLevel.Model, spectrum, false);
                        }

                        inputLevel = inputLevelModels.FirstOrDefault(l => l.CurveInputLevel == CurveInputLevel.Average);
                        if (inputLevel is not null)
                        {
                            spectrum = responseSpectrums.MediumSpectrum;
                            RefreshInputLevelModel(mecoControls, inputLevel.Model, spectrum, false);
                        }

                        inputLevel = inputLevelModels.FirstOrDefault(l => l.CurveInputLevel == CurveInputLevel.Loud);
                        if (inputLevel is not null)
                        {
                            spectrum = responseSpectrums.LoudSpectrum;
                            RefreshInputLevelModel(mecoControls, inputLevel.Model, spectrum, false);
                        }
                    }

                    // Update the table with MPO by Frequency data
                    if (maxOutputSpectrums is not null)
                    {
                        inputLevel = inputLevelModels.FirstOrDefault(l => l.CurveInputLevel == CurveInputLevel.MaxOutput);
                        if (inputLevel is not null)
                        {
                            spectrum = maxOutputSpectrums.MaxSpectrum;
                            RefreshInputLevelModel(mecoControls, inputLevel.Model, spectrum, true);
                        }
                    }

                    // Update the table with MECO data from MecoControls on FI
                    inputLevel = inputLevelModels.FirstOrDefault(l => l.IsCR1);
                    if (inputLevel is not null)
                        RefreshInputLevelModel(mecoControls, inputLevel.Model, spectrum: null, isMaxOutput: false);

                    inputLevel = inputLevelModels.FirstOrDefault(l => l.IsCR2);
                    if (inputLevel is not null)
                        RefreshInputLevelModel(mecoControls, inputLevel.Model, spectrum: null, isMaxOutput: false);
                }
            }
        }

        /// <summary>
        /// This refreshes the MECO input level data model (passed in as a parameter) with values from
        /// either the response spectrum or the max output sinusoid, or from
        /// CR values from the MecoControls object, based on which CR1 or CR2 mode the row is set to.
        /// </summary>
        /// <param name="mecoControls">The MecoControls used to pull values from for CR1 and CR2.</param>
        /// <param name="inputLvlModel">The input level model that has cells to refresh.</param>
        /// <param name="spectrum">The Spectrum to pull values from, if this is not a CR1 or CR2 row.</param>
        /// <param name="isMaxOutput">True if the row is of the MPO type. Some different handling is done in this case.</param>
        public static void RefreshInputLevelModel(IMecoControls mecoControls, InputLevelModel inputLvlModel, Spectrum spectrum, bool isMaxOutput)
        {
            // CR rows take no values from the spectrum, which is why callers pass null for it on
            // those rows.
            if (inputLvlModel.IsCr1 || inputLvlModel.IsCr2)
            {
                int x = 0;
                foreach (SingleCellModel singleCellModel in inputLvlModel.Cells)
                {
                    // CR1 rows show the ratio between kneepoints 2 and 3, and CR2 rows show the
                    // ratio between kneepoints 1 and 2. The index x is the cell's position in the
                    // row, so cells must be in channel order.
                    double compressionAmountToBeDisplayed = inputLvlModel.IsCr1 ?
                                    mecoControls.GetCompressionRatioFromKneepoint2ToKneepoint3(x, false) :
                                    mecoControls.GetCompressionRatioFromKneepoint1ToKneepoint2(x);
                    // Compression ratios are shown to one decimal place, so a ratio of 1.84 is
                    // shown as 1.8.
                    singleCellModel.Value = Math.Round(compressionAmountToBeDisplayed, 1);
                    x++;
                }
            }
            else
            {
                foreach (SingleCellModel singleCellModel in inputLvlModel.Cells)
                {
                    // Gain and output values are rounded to whole numbers. Math.Round rounds
                    // midpoints to even by default, so 62.5 becomes 62 and 63.5 becomes 64.
                    singleCellModel.Value = Math.Round(spectrum[singleCellModel.Frequency], 0);

                    if (isMaxOutput)
                    {
                        // MPO cells always have InOclPlusRange cleared on refresh, whatever the
                        // spectrum value is.
                        singleCellModel.InOclPlusRange = false;
                    }
                }
            }
        }

        /// <summary>
        /// Logic to run at the beginning of a lasso event.
        /// <para/>
        /// This is to check if a Control-click or Shift-click is occurring on an element instead
        /// of starting up a lasso event.
        /// <para/>
        /// If so, the first part of the click behavior is done and the lasso event is aborted.
        /// </summary>
        /// <param name="startElem">The element the mouse was pressed down on to begin the lasso event.</param>
        /// <param name="Shift">True if the shift key was down when the lasso event was started.</param>
        /// <param name="Ctrl">True if the control key was down when the lasso event was started.</param>
        /// <returns>True if a lasso event should be started, false if a control/shift-click is being executed instead.</returns>
        public bool OnBeginLasso(FrameworkElement startElem, bool Shift, bool Ctrl)
        {
            // Shift and Ctrl could both be held down at the same time -> check and process Shift first then second
            if (Shift)
            {
                // A plain shift-click with no prior plain press leaves _shiftAnchor null, and
                // OnShiftClickElement then does nothing.
                if (!Ctrl)
                {
                    OnShiftClickElement(startElem);

                    // Recalculate the selected cells for the up/down buttons
                    RecalcSelectedCellsForUpDownButton();
                }
                // When Shift and Ctrl are held together, nothing is selected, but the lasso is
                // still suppressed.
                return false;
            }
            else if (Ctrl)
            {
                if (!Shift)
                {
                    OnControlClickElement(startElem);

                    // Recalculate the selected cells for the up/down buttons
                    RecalcSelectedCellsForUpDownButton();
                }
                return false;
            }

            // Track the input level of the initial element pressed in the lasso event.
            _inputLevelOfCurrentLasso = GetInputLevelOfSelectableElement(startElem);

            // Track if this lasso is started on an element and follows a prior Shift-click
            _shiftAnchor = startElem;

            return true;
        }

        /// <summary>
        /// Logic to run when the lasso selection changes.
        /// <para/>
        /// All of the channels whose cells are passed in should be selected (so to
        /// speak) and the rest are unselected.
        /// </summary>
        /// <param name="elements">The frequency/channel cells that should be considered selected.</param>
        public void OnLassoedElementsChanged(List<FrameworkElement> elements)
        {
            // A lasso that reaches another gain row switches to whole-channel selection instead of
            // per-row selection.
            if (DoSelectedElementsIntersectMultipleInputLevels(elements))
            {
                LassoAllInputLevels(elements);
                return;
            }

            // Selection-changed notifications are suppressed while the selection is rebuilt, so
            // listeners see one change rather than one per cell.
            using (FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
            {
                // The selection is rebuilt from scratch on every lasso move, so cells that leave
                // the lasso become unselected.
                FineTuningSelectionManager.DeselectAllCells();

                foreach (FrameworkElement fe in elements)
                {
                    // Get the data context of the lassoed element, and the input level of the lassoed element
                    var dataContext = fe.DataContext;
                    CurveInputLevel cil = GetInputLevelOfSelectableElement(fe);

                    // Only select the portion intersected with the starting edge if the CIL of the
                    // lassoed element and the CIL of the lasso start match
                    if (_inputLevelOfCurrentLasso == cil)
                    {
                        if (dataContext is SingleCellViewModel cellVM)
                        {
                            cellVM.CellSelectionInfo.Selected = true;
                        }
                        else if (dataContext is GroupCellViewModel groupCellVM)
                        {
                            groupCellVM.CellGroupSelectionInfo.CellSelectionInfos.ForEach(csi => csi.Selected = true);
                        }
                        else if (dataContext is Channel channelVM)
                        {
                            channelVM.ChannelSelectionInfo.CellSelectionInfos.ForEach(csi => csi.Selected = true);
                        }
                        else if (dataContext is ChannelGroup channelGroupVM)
                        {
                            channelGroupVM.ChannelGroupSelectionInfo.ChannelSelectionInfos.ForEach(cgsi =>
                                cgsi.CellSelectionInfos.ForEach(csi => csi.Selected = true));
                        }
                    }
                }
            }

            // Recalculate the selected cells for the up/down buttons
            RecalcSelectedCellsForUpDownButton();
        }

        /// <summary>
        /// If the elements in the lasso event intersect multiple input levels, we'll need to
        /// handle the selection differently.
        /// <para />
        /// If left side is active, you can go from the max output row to the soft
        /// without issue: MPO row to CR_1 and CR_1 to Soft won't be going across
        /// Average when the right side is inactive, but when the right side is
        /// active the selection needs to go all the way to, e.g., LOUD_CR_2.
        /// Because of this, we need a special case to handle these 2 scenarios:
        /// SIDE--     |      SIDE--      |
        /// ________   | LOUD_CR_2        |
        /// LOUD  <-- LOUD_CR_1    Soft <-- LOUD_CR_1
        /// ________   | Average          |
        /// MAX_OUTPUT | _________________|
        /// </summary>
        /// <param name="elements">The find tuning elements</param>
        /// <returns>True if the selected elements intersect multiple input levels</returns>
        private bool DoSelectedElementsIntersectMultipleInputLevels(List<FrameworkElement> elements)
        {
            // A lasso that starts on the MPO row, a CR row or a channel header is never treated as
            // spanning several levels.
            if (_inputLevelOfCurrentLasso == CurveInputLevel.MaxOutput
                || _inputLevelOfCurrentLasso == CurveInputLevel.None)
            {
                return false;
            }

            foreach (FrameworkElement fe in elements)
            {
                CurveInputLevel cil = GetInputLevelOfSelectableElement(fe);

                // Crossing into the MPO row or into Undefined elements (CR rows and headers) does
                // not count as a second level. Only reaching another gain row does.
                if (_inputLevelOfCurrentLasso != cil
                    && cil != CurveInputLevel.MaxOutput
                    && cil != CurveInputLevel.None)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// If the selected elements include both left and right elements and
        /// the selection spans from the MPO row to a gain cell on the other side,
        /// then we want a selection event that covers all input levels.
        /// </summary>
        /// <param name="elements">The find tuning elements</param>
        private void LassoAllInputLevels(List<FrameworkElement> elements)
        {
            using (FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
            {
                FineTuningSelectionManager.DeselectAllCells();

                foreach (FrameworkElement fe in elements)
                {
                    // Get the data context of the lassoed element, and the input level of the lassoed element
                    var dataContext = fe.DataContext;
                    CurveInputLevel cil = GetInputLevelOfSelectableElement(fe);

                    // Only select the portion intersected with the starting edge if the CIL of the
                    // lassoed element and the CIL of the lasso start match
                    if (_inputLevelOfCurrentLasso == cil)
                    {
                        if (dataContext is SingleCellViewModel cellVM)
                        {
                            var channel = GetChannelFromCell(cellVM);
                            channel.ChannelSelectionInfo
                                .CellSelectionInfos
                                .ForEach(csi => csi.Selected = true);
                        }
                        else if (dataContext is GroupCellViewModel groupCellVM)
                        {
                            var channels = GetChannelsFromCellGroup(groupCellVM);
                            foreach (var channel in channels)
                            {
                                channel.ChannelSelectionInfo
                                    .CellSelectionInfos
                                    .ForEach(csi => csi.Selected = true);
                            }
                        }
                    }
                }
            }

            // Recalculate the selected cells for the up/down buttons
            RecalcSelectedCellsForUpDownButton();
        }

        private Channel GetChannelFromCell(SingleCellViewModel cellVM)
        {
            // The channel is looked up by frequency on CurrentSide's list, not on the side the
            // cell belongs to.
            return (CurrentSide == FittingSide.Left ? LeftChannels : RightChannels)
                .FirstOrDefault(chan => chan.Frequency == cellVM.Frequency);
        }

        private IEnumerable<Channel> GetChannelsFromCellGroup(GroupCellViewModel grpCellVM)
        {
            foreach (var cell in grpCellVM.ChildCells)
            {
                yield return GetChannelFromCell(cell);
            }
        }

        /// <summary>
        /// Recalculates the two collections storing cell model objects that the up/down buttons
        /// use to determine if they are enabled or not and what values to increment up/down on the
        /// selected cells.
        /// </summary>
        public void RecalcSelectedCellsForUpDownButton()
        {
            foreach (FittingSide side in SupportedSide.GetSingleSideIterator())
            {
                // Build a collection of selected & visible (not hover selected only) cell models on a particular side
                List<object> selectedCellsList = new List<object>();

                // Separately track the number of selected (and not hover selected only) group
                // cells because we will want to be able to see the value of all the single cell
                // values in a group cell when each is expanded.
                List<GroupCellViewModel> groupCellCountsList = new List<GroupCellViewModel>();

                // A side that is not set up has a null list. It then gets an empty selection, not
                // a null one.
                List<FineTuningInputLevel> inputLevels = LeftInputLevels;
                if (side == FittingSide.Right) inputLevels = RightInputLevels;

                if (inputLevels is not null)
                {
                    foreach (var fineTuningInputLevelModel in inputLevels)
                    {
                        foreach (var groupCell in fineTuningInputLevelModel.GroupCells)
                        {
                            // Check to see if the group cell is an actual group cell vs. a dummy, and if
                            // it is selected
                            if (groupCell is GroupCellViewModel groupCellModel)
                            {
                                // A selection that is hover-only is left out so that hovering a
                                // row button does not move values with the up/down buttons.
                                if (groupCellModel.Selected && !groupCellModel.HoverSelectedOnly)
                                {
                                    selectedCellsList.Add(groupCell);
                                    groupCellCountsList.Add(groupCellModel);
                                }
                            }
                        }

                        foreach (var cell in fineTuningInputLevelModel.Cells)
                        {
                            // Check to see if the single cell is an actual single cell or a dummy,
                            // and if it is selected
                            if (cell is SingleCellViewModel cellModel)
                            {
                                if (cellModel.Selected && !cellModel.HoverSelectedOnly)
                                {
                                    selectedCellsList.Add(cell);
                                }
                            }
                        }
                    }
                }

                if (side == FittingSide.Right)
                {
                    RightSelectedCellsForUpDownButton = selectedCellsList;
                }
                else
                {
                    LeftSelectedCellsForUpDownButton = selectedCellsList;
                }
            }

        }

        /// <summary>
        /// Sets variables to clean-up from the lasso's state.
        /// </summary>
        /// <param name="abort">Whether the lasso was aborted.</param>
        public void OnEndLasso(bool abort)
        {
            // Both lists are re-announced even when unchanged and even on abort, so bindings
            // refresh once the lasso ends.
            OnPropertyChanged("RightSelectedCellsForUpDownButton");
            OnPropertyChanged("LeftSelectedCellsForUpDownButton");
        }

        public IEnumerable<object> RightSelectedCellsForUpDownButton
        {
            get => _rightSelectedCellsForUpDownButton;
            set => SetProperty(ref _rightSelectedCellsForUpDownButton, value);
        }

        public IEnumerable<object> LeftSelectedCellsForUpDownButton
        {
            get => _leftSelectedCellsForUpDownButton;
            set => SetProperty(ref _leftSelectedCellsForUpDownButton, value);
        }
        #endregion Public Functions

        #region Private Helpers

        /// <summary>
        /// Determines the CurveInputLevel that the selectable element passed in belongs to.
        /// </summary>
        /// <param name="elem">The selectable element to get the input level of.</param>
        /// <returns>The curve input level of the selectable element.</returns>
        private CurveInputLevel GetInputLevelOfSelectableElement(FrameworkElement elem)
        {
            var dataContext = elem.DataContext;

            if (dataContext is FineTuningSingleCellViewModel singleCellVM)
            {
                return singleCellVM.CurveInputLevel;
            }

            if (dataContext is FineTuningGroupCellViewModel groupCellVM)
            {
                return groupCellVM.CurveInputLevel;
            }

            if (dataContext is Channel || dataContext is ChannelGroup)
            {
                return CurveInputLevel.None;
            }

            throw new InvalidOperationException("GetInputLevelOfSelectableElement() error: Unknown data context");
        }

        /// <summary>
        /// Handles making a control-click (toggles selection status) or starting such a control-click (selects the element).
        /// </summary>
        /// <param name="elem">The element that was control-clicked.</param>
        private void OnControlClickElement(FrameworkElement elem)
        {
            // If the currently selected input level
            if (FineTuningSelectionManager.GetCurrentSelectionCIL(out var currentSelectionCIL))
            {
                if (currentSelectionCIL is CurveInputLevel curSelectCIL)
                {
                    // A control-click on a row other than the current selection's row does
                    // nothing, so a selection never spans two rows this way.
                    if (curSelectCIL == GetInputLevelOfSelectableElement(elem))
                    {
                        var dataContext = elem.DataContext;
                        if (dataContext is SingleCellViewModel cellVM)
                        {
                            var cellSelectInfo = cellVM.CellSelectionInfo;
                            // Ctrl-click flips the hard selection. A cell that is only
                            // hover-selected counts as unselected and becomes selected.
                            cellSelectInfo.Selected = !cellSelectInfo.IsHardSelected();
                        }
                        else if (dataContext is GroupCellViewModel groupCellVM)
                        {
                            var cellGroupSelectInfo = groupCellVM.CellGroupSelectionInfo;
                            // The state is read once before the loop so that every child cell gets
                            // the same new value, even when the group was only partly selected.
                            bool selectedBefore = cellGroupSelectInfo.IsHardSelected();
                            cellGroupSelectInfo.CellSelectionInfos.ForEach(csi => csi.Selected = !selectedBefore);
                        }
                        else if (dataContext is Channel channelVM)
                        {
                            var channelSelectInfo = channelVM.ChannelSelectionInfo;
                            bool selectedBefore = channelSelectInfo.IsHardSelected();
                            channelSelectInfo.CellSelectionInfos.ForEach(csi => csi.Selected = !selectedBefore);
                        }
                        else if (dataContext is ChannelGroup channelGroupVM)
                        {
                            var channelGroupSelectInfo = channelGroupVM.ChannelGroupSelectionInfo;
                            bool selectedBefore = channelGroupSelectInfo.IsHardSelected();
                            channelGroupSelectInfo.ChannelSelectionInfos.ForEach(cgsi =>
                                cgsi.CellSelectionInfos.ForEach(csi => csi.Selected = !selectedBefore));
                        }
                    }
                }
            }
            // No other cells are selected yet, so select this one.
            else
            {
                var dataContext = elem.DataContext;
                if (dataContext is SingleCellViewModel cellVM)
                {
                    cellVM.CellSelectionInfo.Selected = true;
                }
                else if (dataContext is GroupCellViewModel groupCellVM)
                {
                    groupCellVM.CellGroupSelectionInfo.CellSelectionInfos.ForEach(csi => csi.Selected = true);
                }
                else if (dataContext is Channel channelVM)
                {
                    channelVM.ChannelSelectionInfo.CellSelectionInfos.ForEach(csi => csi.Selected = true);
                }
                else if (dataContext is ChannelGroup channelGroupVM)
                {
                    channelGroupVM.ChannelGroupSelectionInfo.ChannelSelectionInfos.ForEach(cgsi =>
                                cgsi.CellSelectionInfos.ForEach(csi => csi.Selected = true));
                }
            }
        }

        /// <summary>
        /// Handles making a shift-click (selects all or group of cells or channels between two elements across the row).
        /// </summary>
        /// <param name="elem">The element that was shift-clicked.</param>
        private void OnShiftClickElement(FrameworkElement elem)
        {
            // If no anchor for the shift-click to know where to go from, do nothing.
            if (_shiftAnchor is not null)
            {
                // If there is an existing selection on this row
                if (FineTuningSelectionManager.GetCurrentSelectionCIL(out var currentSelectionCIL))
                {
                    if (currentSelectionCIL is CurveInputLevel currentSelectCIL)
                    {
                        // Only do a shift-click if the last element clicked/shift-clicked is in this row.
                        if (currentSelectCIL == GetInputLevelOfSelectableElement(elem) &&
                            currentSelectCIL == GetInputLevelOfSelectableElement(_shiftAnchor))
                        {
                            // Do nothing if clicked on the same element.
                            if (elem == _shiftAnchor)
                            {
                                return;
                            }

                            // Do the shift-click selection between the 2 elements.
                            SelectBetweenElements(elem, _shiftAnchor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sort the array of two elements by their frequency, lowest first.
        /// </summary>
        /// <param name="elems">Two elements with widths spanning a range of frequencies, lowest frequency first</param>
        private void NormalizeElementsLeftToRight(FrameworkElement[] elems)
        {
            int[] elemLFs = new int[2];
            for (int i = 0; i < elems.GetLength(0); i++)
            {
                var dataContext = elems[i].DataContext;
                if (dataContext is SingleCellViewModel cellVM)
                {
                    elemLFs[i] = cellVM.CellSelectionInfo.CenterFrequency;
                }
                else if (dataContext is GroupCellViewModel groupCellVM)
                {
                    // A group is ordered by its first cell's centre frequency, which is its lowest
                    // frequency.
                    elemLFs[i] = groupCellVM.CellGroupSelectionInfo.CellSelectionInfos[0].CenterFrequency;
                }
                else if (dataContext is Channel channelVM)
                {
                    elemLFs[i] = channelVM.ChannelSelectionInfo.Frequency;
                }
                else if (dataContext is ChannelGroup channelGroupVM)
                {
                    elemLFs[i] = channelGroupVM.ChannelGroupSelectionInfo.ChannelSelectionInfos[0].Frequency;
                }
            }

            // Only two elements are ever sorted. Equal frequencies keep their given order.
            if (elemLFs[0] > elemLFs[1])
            {
                FrameworkElement temp = elems[0];
                elems[0] = elems[1];
                elems[1] = temp;
            }
        }

        /// <summary>
        /// Sorting logic that correctly identifies the right-most and left-most element passed in,
        /// determining the appropriate selection criteria and SelectionInfo object to send selection
        /// to during a shift-click into the Selection Manager.
        /// </summary>
        /// <param name="elem1">The first element that shift-click was done on.</param>
        /// <param name="elem2">The second element that shift-click was done on.</param>
        private void SelectBetweenElements(FrameworkElement elem1, FrameworkElement elem2)
        {
            // Determine the correct selection frequency based on the clicked element, and account for whether the elements clicked in
            // were right-to-left or left-to-right to determine which element is first and which one is second.
            object[] selectInfos = new object[2];
            FrameworkElement[] elemArray = [elem1, elem2];

            // Normalize element array to be left to right (so the rest of the code in this function doesn't have to)
            NormalizeElementsLeftToRight(elemArray);

            // If either end is a channel or channel group, the whole range is selected as
            // channels. A mix of one cell and one channel would then fail the ChannelSelectionInfo
            // cast.
            bool usingChannels = false;
            for (int i = 0; i < elemArray.GetLength(0); i++)
            {
                var dataContext = elemArray[i].DataContext;
                if (dataContext is SingleCellViewModel cellVM)
                {
                    selectInfos[i] = cellVM.CellSelectionInfo;
                }
                else if (dataContext is GroupCellViewModel groupCellVM)
                {
                    // For a group cell, the left end uses its first cell and the right end uses
                    // its last cell, so both end groups are included whole. For example, groups
                    // spanning cells 0–2 and 6–8 select cells 0 through 8.
                    selectInfos[i] = groupCellVM.CellGroupSelectionInfo.CellSelectionInfos[(i == 0) ? 0 : groupCellVM.CellGroupSelectionInfo.CellSelectionInfos.Count - 1];
                }
                else if (dataContext is Channel channelVM)
                {
                    selectInfos[i] = channelVM.ChannelSelectionInfo;
                    usingChannels = true;
                }
                else if (dataContext is ChannelGroup channelGroupVM)
                {
                    // The same first/last rule applies to channel groups, so the range covers
                    // every channel of both end groups.
                    selectInfos[i] = channelGroupVM.ChannelGroupSelectionInfo.ChannelSelectionInfos[(i == 0) ? 0 : channelGroupVM.ChannelGroupSelectionInfo.ChannelSelectionInfos.Count - 1];
                    usingChannels = true;
                }
            }

            // Do the selection operation (for selecting channels, which include cells, or for selecting just cells)
            if (usingChannels)
            {
                FineTuningSelectionManager.SelectAllBetweenChannels(
                    (ChannelSelectionInfo)selectInfos[0], (ChannelSelectionInfo)selectInfos[1]);
            }
            else
            {
                FineTuningSelectionManager.SelectAllBetweenCells(
                    (FineTuningCellSelectionInfo)selectInfos[0], (FineTuningCellSelectionInfo)selectInfos[1]);
            }
        }

        #endregion Private Helpers

        #region Init

        public List<FineTuningInputLevel> LeftInputLevels { get; set; }
        public List<FineTuningInputLevel> RightInputLevels { get; set; }

        private void CreateInputLevels(FineTuningSelectionManager selMgr)
        {
            // The lists are reset to null so that a side that is not supported stays null and can
            // be detected by the null checks elsewhere.
            LeftInputLevels = null;
            RightInputLevels = null;

            foreach (var side in GetSupportedAndCompatibleSideFromCurrentSide().GetSingleSideIterator())
            {
                IFittingInstrument fi;
                List<FineTuningInputLevel> inputLevelModels;

                if (side == FittingSide.Left)
                {
                    fi = LeftFI;
                    LeftInputLevels = [];
                    inputLevelModels = LeftInputLevels;
                }
                else
                {
                    fi = RightFI;
                    RightInputLevels = [];
                    inputLevelModels = RightInputLevels;
                }

                var allLevels = CreateInputLevelModelsForMemory(fi.VirtualHearingAid.ChannelConfiguration.MecoProductChannels, IsDedicatedMusic)
                    .Select(inputLevelModel =>
                        {
                            IEnumerable<IFrequencyAndValue> levelCells;
                            IEnumerable<IGroupCellViewModel> groupCells;
                            if (inputLevelModel.IsCr1 || inputLevelModel.IsCr2)
                            {
                                CreateCompressionRatioCellsForInputLevelModel(inputLevelModel, selMgr, out levelCells, out groupCells);
                            }
                            else
                            {
                                CreateCellViewModelsForInputLevelModel(side, inputLevelModel, selMgr, out levelCells, out groupCells);
                            }
                            return new FineTuningInputLevel(inputLevelModel, levelCells, groupCells);
                        });
                inputLevelModels.AddRange(allLevels);
            }
        }

        public static IEnumerable<InputLevelModel> CreateInputLevelModelsForMemory(
            IReadOnlyList<PRINOZO.TeldeLia.Definition.ProductStructures.IProductChannel> mecoProductChannels,
            bool isDedicatedMusic)
        {
            List<InputLevelModel> inputLevelModels = new();
            IEnumerable<SingleCellModel> cellModels;

            // Create LOUD row
            cellModels = CreateCellModels(mecoProductChannels, CurveInputLevel.Loud);
            inputLevelModels.Add(new InputLevelModel(CurveInputLevel.Loud, cellModels, false, false));

            // With dedicated music there are only two rows, Loud then Soft. Otherwise the order is
            // Loud, a CR row, Average, a CR row, Soft and MaxOutput.
            if (!isDedicatedMusic)
            {
                // Create LOUD_CR_2 row
                cellModels = CreateCompressionRatioCellModelsForMemory(mecoProductChannels, CurveInputLevel.None);
                // The CR rows carry CurveInputLevel.None rather than a level of their own.
                // They are told apart only by the two flags, and lasso logic treats Undefined as
                // "no row".
                inputLevelModels.Add(new InputLevelModel(CurveInputLevel.None, cellModels, true, false));

                // Create AVERAGE row
                cellModels = CreateCellModels(mecoProductChannels, CurveInputLevel.Average);
                inputLevelModels.Add(new InputLevelModel(CurveInputLevel.Average, cellModels, false, false));

                // Create AVERAGE_CR_1 row
                cellModels = CreateCompressionRatioCellModelsForMemory(mecoProductChannels, CurveInputLevel.None);
                inputLevelModels.Add(new InputLevelModel(CurveInputLevel.None, cellModels, false, true));
            }

            // Create SOFT row
            cellModels = CreateCellModels(mecoProductChannels, CurveInputLevel.Soft);
            inputLevelModels.Add(new InputLevelModel(CurveInputLevel.Soft, cellModels, false, false));

            // Dedicated music has no MaxOutput row, so lookups for MaxOutput find nothing and that
            // refresh is skipped.
            if (!isDedicatedMusic)
            {
                // Create MAX OUT row
                cellModels = CreateCellModels(mecoProductChannels, CurveInputLevel.MaxOutput);
                inputLevelModels.Add(new InputLevelModel(CurveInputLevel.MaxOutput, cellModels, false, false));
            }
            return inputLevelModels;
        }

        /// <summary>
        /// Creates a collection of cells for use in rows for compression ratio
        /// (they use an index that's easier to work with).
        /// </summary>
        /// <param name="mecoProductChannels">List of IProductChannels from which to obtain frequencies</param>
        /// <param name="curveInputLevel">The curve input level (This is used for Tag and possibly Header Label)</param>
        /// <returns>An ordered list of models, one model per IProductChannel, using return object</returns>
        private static IEnumerable<SingleCellModel> CreateCompressionRatioCellModelsForMemory(
            IReadOnlyList<PRINOZO.TeldeLia.Definition.ProductStructures.IProductChannel> mecoProductChannels, CurveInputLevel curveInputLevel)
        {
            // Each compression-ratio cell starts with its channel index as its Value (0, 1, 2 …).
            // RefreshInputLevelModel later replaces it with the rounded ratio.
            return [.. mecoProductChannels.Select((channel, index) =>
                            new SingleCellModel(curveInputLevel, channel.DisplayCenterFrequency) { Value = index })];
        }

        /// <summary>
        /// Creates a collection of cells for use in rows that display compression ratio.
        /// (Compression ratio displays uses an int value always, so the use of this function differs from the rest.)
        /// </summary>
        /// <param name="model">The input level model object. This provides how many cells should be in the collection, and the values for them.</param>
        /// <param name="selMgr">The selection manager. This provides association of cells to channels and to groups.</param>
        /// <param name="crCells">Out param. This will be updated with an ordered list of the cells from model.</param>
        /// <param name="crCellGroups">Out param. This will be updated with collections of cells to represent each gog.</param>
        private static void CreateCompressionRatioCellsForInputLevelModel(InputLevelModel model, FineTuningSelectionManager selMgr, out IEnumerable<IFrequencyAndValue> crCells, out IEnumerable<IGroupCellViewModel> crCellGroups)
        {
            var singleCells = new List<SingleCompressionRatioCellViewModel>();
            crCells = singleCells;

            var groupCells = new List<GroupCompressionRatioCellViewModel>();
            crCellGroups = groupCells;

            // Cell i is tied to channel selection info i, so the channel selection infos must
            // cover at least as many entries as the row has cells.
            for (int i = 0; i < model.Cells.Count(); i++)
            {
                ChannelSelectionInfo channelSelectionInfo = null;

                if (selMgr is not null)
                {
                    channelSelectionInfo = selMgr.AllChannelSelectionInfos[i];
                }

                singleCells.Add(new SingleCompressionRatioCellViewModel(model.Cells.ElementAt(i), channelSelectionInfo));
            }

            // Without a selection manager the CR row gets single cells only and no group cells.
            if (selMgr is null) return;

            int beginCellIdx = 0;

            for (int g = 0; g < selMgr.ColumnsPerGroup.Count; g++)
            {
                // Get existing non-group cells for this group
                var groupIdxCells = new List<SingleCompressionRatioCellViewModel>();

                // Group cells take consecutive single cells, so the widths in ColumnsPerGroup must
                // not add up to more than the row has cells.
                for (int c = 0; c < selMgr.ColumnsPerGroup[g]; c++)
                {
                    groupIdxCells.Add(singleCells.ElementAt(beginCellIdx));
                    beginCellIdx++;
                }

                // Create new group cell vm and append to output
                groupCells.Add(new GroupCompressionRatioCellViewModel(groupIdxCells, selMgr.AllGroupSelectionInfos[g]));
            }
        }

        #region Cell View Model

        internal static IEnumerable<SingleCellModel> CreateCellModels(
            IReadOnlyList<PRINOZO.TeldeLia.Definition.ProductStructures.IProductChannel> mecoProductChannels, CurveInputLevel curveInputLevel)
        {
            return [.. mecoProductChannels.Select(channel => new SingleCellModel(curveInputLevel, channel.DisplayCenterFrequency))];
        }

        /// <summary>
        /// This inputLevelModel-CellSelectionManager pair together allow constructing the collection of cell objects
        /// and a collection of group cell objects for use as the data model in a dual compression row.
        /// </summary>
        /// <param name="side">The side of the FineTuning session (Left or Right)</param>
        /// <param name="model">The Input Level model to go off of.</param>
        /// <param name="selMgr">The Selection Manager to use to create the select-info objects associated with the cells.</param>
        /// <param name="allCellVms">The out parameter containing the cell models.</param>
        /// <param name="allCellGroups">The out parameter containing the group cell models.</param>
        private static void CreateCellViewModelsForInputLevelModel(FittingSide side, InputLevelModel model, FineTuningSelectionManager selMgr, out IEnumerable<IFrequencyAndValue> allCellVms, out IEnumerable<IGroupCellViewModel> allCellGroups)
        {
            List<SingleCellViewModel> cellVMs = new();
            List<GroupCellViewModel> gcVMs = new();

            allCellVms = cellVMs;
            allCellGroups = gcVMs;

            List<CellGroupSelectionInfo> cellGroupSelectionInfoList = selMgr.GetGroupSelectionInfoListFromInputLevel(model.CurveInputLevel);

            int j = 0;

            // ColumnsPerGroup gives the width of each group, for example [3, 2] puts cells 0–2 in
            // group 0 and cells 3–4 in group 1.
            for (int groupIdx = 0; groupIdx < selMgr.ColumnsPerGroup.Count; groupIdx++)
            {
                List<SingleCellViewModel> cellMemory = new();

                for (int cellIdx = 0; cellIdx < selMgr.ColumnsPerGroup[groupIdx]; cellIdx++)
                {
                    SingleCellModel cellModel = model.Cells.ElementAt(j);
                    // Cell selection infos are taken by group and by position within the group,
                    // while j walks the row's cells in order. Row length must equal the sum of
                    // ColumnsPerGroup.
                    FineTuningSingleCellViewModel cellVM = new(side, cellGroupSelectionInfoList[groupIdx].CellSelectionInfos[cellIdx] as FineTuningCellSelectionInfo, cellModel);
                    cellVMs.Add(cellVM);
                    cellMemory.Add(cellVM);
                    j++;
                }

                FineTuningGroupCellViewModel groupCellVM = new(groupIdx, side, model.CurveInputLevel, cellMemory, cellGroupSelectionInfoList[groupIdx]);
                gcVMs.Add(groupCellVM);
            }
        }

        #endregion Cell View Model

        #region Channel

        public List<Channel> LeftChannels { get; set; }
        public List<Channel> RightChannels { get; set; }

        private void CreateChannels(FineTuningSelectionManager selMgr)
        {
            // This prevents duplicate or leftover ViewModels from keeping in memory if a new view model has
            // the data for the same preset, lasting for longer than just the view model lifetime.
            // It does this by creating a new collection rather than clearing and re-using the old collection
            // when this function is called. In this way, the old collection is also eligible for garbage collection
            // as soon as no other references exist.
            LeftChannels = null;
            // Setting both lists to null first means an unsupported side is left as null rather
            // than keeping an older list.
            RightChannels = null;

            foreach (var singleSide in GetSupportedAndCompatibleSideFromCurrentSide().GetSingleSideIterator())
            {
                IFittingInstrument fi = null;
                List<Channel> chanList = null;
                if (singleSide == FittingSide.Left)
                {
                    fi = LeftFI;
                    LeftChannels = new List<Channel>();
                    chanList = LeftChannels;
                }
                else
                {
                    fi = RightFI;
                    RightChannels = new List<Channel>();
                    chanList = RightChannels;
                }

                var chanCfg = fi.VirtualHearingAid.ChannelConfiguration;
                for (int i = 0; i < chanCfg.MecoProductChannels.Count; i++)
                {
                    int freq = chanCfg.MecoProductChannels[i].DisplayCenterFrequency;
                    string headerLabel = freq.ToString(System.Globalization.CultureInfo.CurrentCulture);
                    string headerLabelSuffix = "";
                    // Frequencies of 1000 and above are shown in kilohertz to one decimal place.
                    // 1500 gives "1.5" with the suffix "K", 2000 gives "2", and 750 stays "750"
                    // with no suffix.
                    if (freq >= 1000)
                    {
                        headerLabel = (Math.Round(freq / 1000d, 1)).ToString(System.Globalization.CultureInfo.CurrentCulture);
                        headerLabelSuffix = "K";
                    }
                    // Both sides use the same AllChannelSelectionInfos[i], which is how a channel
                    // on the left and the same channel on the right share one selection state.
                    Channel c = new(fi.Side.ToFittingSide(), freq, selMgr.AllChannelSelectionInfos[i])
                    {
                        HeaderLabel = headerLabel,
                        HeaderLabelSuffix = headerLabelSuffix,
                        AlwaysShowK = (freq % 1000 == 0)
                    };

                    chanList.Add(c);
                }
            }
        }

        #endregion Channel

        #region ChannelGroup

        public List<ChannelGroup> LeftChannelGroups { get; set; }
        public List<ChannelGroup> RightChannelGroups { get; set; }
        public List<Gog> LeftGogs { get; set; }
        public List<Gog> RightGogs { get; set; }

        private void CreateChannelGroups(FineTuningSelectionManager selMgr)
        {
            // This prevents duplicate or leftover ViewModels from keeping in memory if a new view model has 
            // the data for the same preset, lasting for longer than just the view model lifetime.
            // It does this by creating a new collection rather than clearing and re-using the old collection 
            // when this function is called. In this way, the old collection is also eligible for garbage collection
            // as soon as no other references exist.
            LeftChannelGroups = null;
            RightChannelGroups = null;

            foreach (var side in GetSupportedAndCompatibleSideFromCurrentSide().GetSingleSideIterator())
            {
                IFittingInstrument fi = null;
                List<ChannelGroup> chanGrpList = null;
                List<Channel> chanList = null;
                if (side == FittingSide.Left)
                {
                    fi = LeftFI;
                    LeftChannelGroups = new List<ChannelGroup>();
                    chanGrpList = LeftChannelGroups;
                    // This reads the channel list filled by CreateChannels, so the constructor
                    // must create channels before channel groups.
                    chanList = LeftChannels;
                }
                else
                {
                    fi = RightFI;
                    RightChannelGroups = new List<ChannelGroup>();
                    chanGrpList = RightChannelGroups;
                    chanList = RightChannels;
                }

                var chanCfg = fi.VirtualHearingAid.ChannelConfiguration;
                List<int> channelGroupSizes = selMgr.ColumnsPerGroup;
                int currChanIdx = 0;
                int currChanGrpIdx = 0;
                foreach (var grpSelInfo in selMgr.AllGroupSelectionInfos)
                {
                    // Groups take consecutive channels. For sizes [3, 2], group 0 spans channels 0
                    // to 2 and group 1 spans channels 3 to 4.
                    double chanGrpMinFreq = chanCfg.MecoProductChannels[currChanIdx].ModelCenterFrequency;
                    double chanGrpMaxFreq = chanCfg.MecoProductChannels[currChanIdx + channelGroupSizes[currChanGrpIdx] - 1].ModelCenterFrequency;

                    ChannelGroup cg = new(fi.Side.ToFittingSide(), currChanGrpIdx, grpSelInfo)
                    {
                        ColumnCount = channelGroupSizes[currChanGrpIdx],
                        HeaderLabelMin = chanList[currChanIdx].HeaderLabel,
                        HeaderLabelSuffixMin = (chanGrpMinFreq >= 1000) ? "K" : "",
                        AlwaysShowKMin = (chanGrpMinFreq % 1000 == 0),
                        HeaderLabelMax = chanList[currChanIdx + channelGroupSizes[currChanGrpIdx] - 1].HeaderLabel,
                        HeaderLabelSuffixMax = (chanGrpMaxFreq >= 1000) ? "K" : "",
                        AlwaysShowKMax = (chanGrpMaxFreq % 1000 == 0),
                        Index = currChanGrpIdx
                    };

                    chanGrpList.Add(cg);
                    currChanIdx += cg.ColumnCount;
                    currChanGrpIdx++;
                }
            }
        }

        /// <summary>
        /// Groups gogs together.
        /// Can only be called once all the channel groups are in the view-model (not just one side)
        /// </summary>
        private void CreateGogs(FineTuningSelectionManager selMgr)
        {
            LeftGogs = null;
            RightGogs = null;
            foreach (var side in GetSupportedAndCompatibleSideFromCurrentSide().GetSingleSideIterator())
            {
                List<Gog> gogList = null;
                List<ChannelGroup> cgList = null;
                if (side == FittingSide.Left)
                {
                    // Gogs are built per side, but both sides walk the same selection infos and
                    // sizes, so their indexes line up with GogsCollapsed.
                    gogList = LeftGogs = new List<Gog>();
                    cgList = LeftChannelGroups;
                }
                else
                {
                    gogList = RightGogs = new List<Gog>();
                    cgList = RightChannelGroups;
                }

                int currGogIdx = 0;
                int currCgIdx = 0;
                // Each gog takes the next GroupCount channel groups in order, so the entries of
                // GroupsPerGog must add up to no more than the number of channel groups.
                foreach (var gogSelInfo in selMgr.AllGogSelectionInfos)
                {
                    // Left and right gogs share the same GogSelectionInfo, so selecting a gog on
                    // one side also marks it on the other side.
                    Gog g = new(side, currGogIdx, gogSelInfo)
                    {
                        GroupCount = selMgr.GroupsPerGog[currGogIdx],
                        HeaderLabel = selMgr.GogHeaders[currGogIdx]
                    };
                    gogList.Add(g);
                    for (int currCG = 0; currCG < g.GroupCount; currCG++)
                    {
                        ChannelGroup cg = cgList[currCgIdx];
                        cg.ParentGog = g;
                        g.ChannelGroups.Add(cg);
                        currCgIdx++;
                    }
                    currGogIdx++;
                }
            }
        }

        /// <summary>
        /// Updates all Gogs & ChannelGroups of both sides to the state that's
        /// currently in the ParentViewModel.GogCollapsedState.
        /// </summary>
        internal void UpdateChannelGroupsCollapsedState()
        {
            // This needs to be done by index to make it synchronized between both sides.
            for (int idxGog = 0; idxGog < ParentViewModel.GogsCollapsed.Count; idxGog++)
            {
                bool collapsedState = ParentViewModel.GogsCollapsed[idxGog];

                // Process left side
                if (LeftGogs is not null)
                {
                    LeftGogs[idxGog].Collapsed = collapsedState;
                }

                // Process right side
                if (RightGogs is not null)
                {
                    RightGogs[idxGog].Collapsed = collapsedState;
                }

                // Cells are cleared only when collapsing. Expanding keeps the current selection.
                if (collapsedState)
                {
                    ClearSelectedCellsInCollapsedGog(idxGog);
                }
            }

            RecalcSelectedCellsForUpDownButton();
        }

        /// <summary>
        /// Deselects the cells inside group cells of a gog that has just been collapsed
        /// as well as the gog cell that parents it. There must be at least one cell on
        /// the same row in the same gain column that is not selected. Remember that selected
        /// cells that are hover-selected only don't count.
        /// </summary>
        /// <param name="idxGog">The index of the freshly collapsed gog.</param>
        private void ClearSelectedCellsInCollapsedGog(int idxGog)
        {
            GogSelectionInfo gogSelInfo = FineTuningSelectionManager.AllGogSelectionInfos[idxGog];
            // CR rows are not listed, so collapsing leaves their selection unchanged.
            foreach (var mainCIL in new CurveInputLevel[] { CurveInputLevel.Soft, CurveInputLevel.Average, CurveInputLevel.Loud, CurveInputLevel.MaxOutput })
            {
                foreach (var groupSelInfo in gogSelInfo.GroupSelectionInfos)
                {
                    List<CellSelectionInfo> allCellSelInfosForGroup = FineTuningSelectionManager.GetAllCellSelectionInfosForGroup(FineTuningSelectionManager.GetGroupSelectionInfoListFromInputLevel(mainCIL), groupSelInfo.Index);

                    // A group that is fully selected stays selected when its gog collapses, and a
                    // group with no selection is left alone. Only a partly selected group is
                    // cleared, because the collapsed group cell could not show a partial state.
                    if (!allCellSelInfosForGroup.All(c => (c).Selected))
                    {
                        if (allCellSelInfosForGroup.Find(c => (c).Selected) is not null)
                        {
                            allCellSelInfosForGroup.ForEach(c => (c).Selected = false);
                        }
                    }
                }
            }
        }

        internal void DeselectMaxOutputCellsWhenRowGetsHidden()
        {
            // Hidden MPO cells are deselected so that the up/down buttons cannot change values the
            // user can no longer see.
            FineTuningSelectionManager.GetCellSelectionInfosByIdentifier(CurveInputLevel.MaxOutput)
                    .ForEach(c => c.Selected = false);

            RecalcSelectedCellsForUpDownButton();
        }

        #endregion ChannelGroup
        #endregion Init

        #region Row Visible States

        /// <summary>
        /// This property creates a new command object on every read.
        /// </summary>
        public DelegateCommand GogHeaderClickCommand => new(obj =>
        {
            int idxGog = 0;
            // A command parameter that is not an int falls back to gog 0.
            if (obj is int index)
            {
                idxGog = index;
            }

            // Flip the collapsed state.
            ParentViewModel.GogsCollapsed[idxGog] = !ParentViewModel.GogsCollapsed[idxGog];

            // Update all channel groups on both sides of the assembly.
            Gog g = (LeftGogs is not null) ? LeftGogs[idxGog] : RightGogs[idxGog];
            TrackData.TrackFineTuningExpanderClicked(idxGog, g.Collapsed, IsStreaming);

            // This also recalculates the up/down selection, since collapsing may have cleared
            // cells.
            UpdateChannelGroupsCollapsedState();

            // Keep track of whether at least one gog is collapsed.
            ParentViewModel.FireAllGroupsCollapsedEvent();
        });

        /// <summary>
        /// Updates the Hidden state of the lists of InputLevelModels to reflect what is currently in
        /// the fine tuning settings persister.
        /// 
        /// This method is to be called on tab-change and on preset-change, because those are the cases
        /// a refresh needs to happen to a view model (if a model state change happens that is exposed,
        /// a change event will be fired and the data will be refreshed).
        /// 
        /// In these cases, we haven't had a chance to listen to try to change the ViewModel state, because
        /// the tab-change and preset-change were made outside the ViewModel (to this particular instance).
        /// </summary>
        public void UpdateRowHiddenState()
        {
            foreach (var inputLevels in new List<FineTuningInputLevel>[] { LeftInputLevels, RightInputLevels })
            {
                if (inputLevels is not null)
                {
                    foreach (FineTuningInputLevel inputLvl in inputLevels)
                    {
                        // CR rows are marked by flags, not by their level, because both carry
                        // Undefined.
                        if (inputLvl.IsCR1 || inputLvl.IsCR2)
                        {
                            inputLvl.Hidden = !ParentViewModel.CRRowsVisible;
                        }

                        if (inputLvl.CurveInputLevel == CurveInputLevel.MaxOutput)
                        {
                            inputLvl.Hidden = !ParentViewModel.MPORowVisible;
                        }
                    }
                }
            }
        }

        #endregion

        #region HoverSelect and Selected-tracking

        /// <summary>
        /// Sets the HoverSelected state of all select infos on a given input level
        /// </summary>
        /// <param name="cil">The input level to change HoverSelected states on</param>
        /// <param name="select">True to turn on HoverSelected state, false to turn it off</param>
        public void HoverSelectAllCellsOnRow(CurveInputLevel cil, bool select)
        {
            using (FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
            {
                // Old hover marks are cleared first, so hovering one row button never leaves
                // another row highlighted.
                FineTuningSelectionManager.DeselectAllCells_HoverOnly();

                List<CellSelectionInfo> allCellSelInfos = FineTuningSelectionManager.GetCellSelectionInfosByIdentifier(cil);

                foreach (var selInfo in allCellSelInfos)
                {
                    selInfo.HoverSelected = select;
                }
            }
        }

        /// <summary>
        /// Sets the HoverSelected state of all select infos on gain cells for all input levels
        /// </summary>
        /// <param name="select">True to turn on HoverSelected state, false to turn it off</param>
        public void HoverSelectAllGainCells(bool select)
        {
            using (FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
            {

                FineTuningSelectionManager.DeselectAllCells_HoverOnly();

                // "All gain" means only the Loud, Average and Soft rows. MPO and CR rows are not
                // included.
                foreach (var CIL in new CurveInputLevel[] { CurveInputLevel.Loud, CurveInputLevel.Average, CurveInputLevel.Soft })
                {
                    var selInfos = FineTuningSelectionManager.GetGroupSelectionInfoListFromInputLevel(CIL);

                    foreach (var grpInfo in selInfos)
                    {
                        foreach (var selInf in grpInfo.CellSelectionInfos)
                        {
                            selInf.HoverSelected = select;
                        }
                    }
                }
            }
        }

        private bool IsWholeRowSelected(CurveInputLevel cil, out bool hoverSelectedOnly)
        {
            hoverSelectedOnly = false;
            foreach (var selInfo in FineTuningSelectionManager.GetGroupSelectionInfoListFromInputLevel(cil))
            {
                foreach (CellSelectionInfo cellInfo in selInfo.CellSelectionInfos)
                {
                    // A row counts as selected whole only when every cell is selected. An empty
                    // row counts as selected whole.
                    if (!cellInfo.Selected)
                    {
                        return false;
                    }

                    // One hover-only cell is enough to mark the whole row as hover-only.
                    if (cellInfo.IsHoverSelectedOnly())
                    {
                        hoverSelectedOnly = true;
                    }
                }
            }

            return true;
        }

        private bool IsAtLeastOneCellOnRowSelected(CurveInputLevel cil)
        {
            foreach (var selInfo in FineTuningSelectionManager.GetGroupSelectionInfoListFromInputLevel(cil))
            {
                foreach (CellSelectionInfo cellInfo in selInfo.CellSelectionInfos)
                {
                    if (cellInfo.Selected)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Call this to fire all property changed events for properties that indicate what rows are selected
        /// </summary>
        internal void FireEventsForRowsSelectedProperties()
        {
            _allGainCellsSelected = false;
            _allGainCellsSelectedHoverOnly = false;
            if (IsWholeRowSelected(CurveInputLevel.Loud, out bool loudHoverSelectedOnly))
            {
                _allLoudCellsSelected = true;
                _allLoudCellsSelectedHoverOnly = loudHoverSelectedOnly;
            }
            else
            {
                _allLoudCellsSelected = false;
                _allLoudCellsSelectedHoverOnly = false;
            }

            if (IsWholeRowSelected(CurveInputLevel.Average, out bool avgHoverSelectedOnly))
            {
                _allAverageCellsSelected = true;
                _allAverageCellsSelectedHoverOnly = avgHoverSelectedOnly;
            }
            else
            {
                _allAverageCellsSelected = false;
                _allAverageCellsSelectedHoverOnly = false;
            }

            if (IsWholeRowSelected(CurveInputLevel.Soft, out bool softHoverSelectedOnly))
            {
                _allSoftCellsSelected = true;
                _allSoftCellsSelectedHoverOnly = softHoverSelectedOnly;
            }
            else
            {
                _allSoftCellsSelected = false;
                _allSoftCellsSelectedHoverOnly = false;
            }

            if (IsWholeRowSelected(CurveInputLevel.MaxOutput, out bool mpoHoverSelectedOnly))
            {
                _allMaxOutputCellsSelected = true;
                _allMaxOutputCellsSelectedHoverOnly = mpoHoverSelectedOnly;
            }
            else
            {
                _allMaxOutputCellsSelected = false;
                _allMaxOutputCellsSelectedHoverOnly = false;
            }

            _allGainCellsSelected = _allLoudCellsSelected && _allAverageCellsSelected && _allSoftCellsSelected;
            // All gain rows are hover-only when all three are fully selected and at least one of
            // them got there through hover alone.
            _allGainCellsSelectedHoverOnly = _allGainCellsSelected && (_allLoudCellsSelectedHoverOnly || _allAverageCellsSelectedHoverOnly || _allSoftCellsSelectedHoverOnly);

            _atLeastOneLoudCellSelected = IsAtLeastOneCellOnRowSelected(CurveInputLevel.Loud);
            _atLeastOneAverageCellSelected = IsAtLeastOneCellOnRowSelected(CurveInputLevel.Average);
            _atLeastOneSoftCellSelected = IsAtLeastOneCellOnRowSelected(CurveInputLevel.Soft);
            _atLeastOneMaxOutputCellSelected = IsAtLeastOneCellOnRowSelected(CurveInputLevel.MaxOutput);

            OnPropertyChanged(nameof(AllGainCellsSelected));
            OnPropertyChanged(nameof(AllLoudCellsSelected));
            OnPropertyChanged(nameof(AllAverageCellsSelected));
            OnPropertyChanged(nameof(AllSoftCellsSelected));
            OnPropertyChanged(nameof(AllMaxOutputCellsSelected));

            OnPropertyChanged(nameof(AllGainCellsSelectedHoverOnly));
            OnPropertyChanged(nameof(AllLoudCellsSelectedHoverOnly));
            OnPropertyChanged(nameof(AllAverageCellsSelectedHoverOnly));
            OnPropertyChanged(nameof(AllSoftCellsSelectedHoverOnly));
            OnPropertyChanged(nameof(AllMaxOutputCellsSelectedHoverOnly));

            OnPropertyChanged(nameof(AtLeastOneLoudCellSelected));
            OnPropertyChanged(nameof(AtLeastOneAverageCellSelected));
            OnPropertyChanged(nameof(AtLeastOneSoftCellSelected));
            OnPropertyChanged(nameof(AtLeastOneMaxOutputCellSelected));

        }

        public bool AllGainCellsSelected => _allGainCellsSelected;
        public bool AllGainCellsSelectedHoverOnly => _allGainCellsSelectedHoverOnly;

        public bool AllLoudCellsSelected => _allLoudCellsSelected;
        public bool AllLoudCellsSelectedHoverOnly => _allLoudCellsSelectedHoverOnly;

        public bool AllAverageCellsSelected => _allAverageCellsSelected;
        public bool AllAverageCellsSelectedHoverOnly => _allAverageCellsSelectedHoverOnly;

        public bool AllSoftCellsSelected => _allSoftCellsSelected;
        public bool AllSoftCellsSelectedHoverOnly => _allSoftCellsSelectedHoverOnly;

        public bool AllMaxOutputCellsSelected => _allMaxOutputCellsSelected;
        public bool AllMaxOutputCellsSelectedHoverOnly => _allMaxOutputCellsSelectedHoverOnly;

        /// <summary>
        /// These are true only for a partial selection. A fully selected row reports false here and
        /// true in the matching AllXxxCellsSelected.
        /// </summary>
        public bool AtLeastOneLoudCellSelected => _atLeastOneLoudCellSelected && !AllLoudCellsSelected;
        public bool AtLeastOneAverageCellSelected => _atLeastOneAverageCellSelected && !AllAverageCellsSelected;
        public bool AtLeastOneSoftCellSelected => _atLeastOneSoftCellSelected && !AllSoftCellsSelected;
        public bool AtLeastOneMaxOutputCellSelected => _atLeastOneMaxOutputCellSelected && !AllMaxOutputCellsSelected;


        #endregion

        #region Button Behavior

        /// <summary>
        /// Indicates whether the CR/MPO buttons on the bottom-left are enabled or not.
        /// This is to account for the EHS-domain code and/or iHearAlt for certain
        /// products having overriding CR tables.
        /// </summary>
        public virtual bool ShowCRMPOToggleButton => true;

        private DelegateCommand? _displayCRCommand;

        /// <summary>
        /// Opens the CR rows and closes the MPO row (mutually exclusive rows).
        /// </summary>
        public virtual DelegateCommand DisplayCRCommand
        {
            get => _displayCRCommand ??= new DelegateCommand(obj =>
                    {
                        // The CR rows and the MPO row are never shown together. Each command turns
                        // the other off.
                        ParentViewModel.CRRowsVisible = true;
                        ParentViewModel.MPORowVisible = false;
                        UpdateRowHiddenState();
                        TrackData.TrackFineTuningTableMode("CR", IsStreaming);
                    });
        }

        private DelegateCommand? _displayMPOCommand;

        /// <summary>
        /// Opens the MPO rows and closes the CR rows (mutually exclusive rows).
        /// </summary>
        public virtual DelegateCommand DisplayMPOCommand
        {
            get => _displayMPOCommand ??= new DelegateCommand(obj =>
                {
                    ParentViewModel.MPORowVisible = true;
                    ParentViewModel.CRRowsVisible = false;
                    UpdateRowHiddenState();
                    TrackData.TrackFineTuningTableMode("MPO", IsStreaming);
                });
        }

        /// <summary>
        /// Creates a command that will toggle selection of all cells or group of cells (depends on binaural mode) on a row
        /// </summary>
        /// <param name="cil">The input level of the row to toggle selection for</param>
        /// <returns>The constructed DelegateCommand for the respective row</returns>
        private DelegateCommand CreateInputLevelClickCommand(CurveInputLevel cil)
        {
            return new DelegateCommand(obj =>
            {
                using (FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    // The whole table is deselected first, so a row button leaves only that row's
                    // toggle result, never a mix with other rows.
                    FineTuningSelectionManager.DeselectAllCells();
                    FineTuningSelectionManager.ToggleSelectAllCellsForRow(
                        FineTuningSelectionManager.GetGroupSelectionInfoListFromInputLevel(cil), null);
                }

                RecalcSelectedCellsForUpDownButton();
            });
        }

        private DelegateCommand? _clickLoudInputLevelCommand;
        public DelegateCommand ClickLoudInputLevelCommand
        {
            get => _clickLoudInputLevelCommand ??= CreateInputLevelClickCommand(CurveInputLevel.Loud);
        }
        public string LoudButtonTooltip
            => string.Format(System.Globalization.CultureInfo.CurrentCulture,
                UITranslator.GetString((ProFitStringKeys)1729158), GetACurrentFittingInstrument().ModelAndTargetParameters.LoudInputLevel);

        private DelegateCommand? _clickAverageInputLevelCommand;
        public DelegateCommand ClickAverageInputLevelCommand
        {
            get => _clickAverageInputLevelCommand ??= CreateInputLevelClickCommand(CurveInputLevel.Average);
        }

        public string AvgButtonTooltip
            => string.Format(System.Globalization.CultureInfo.CurrentCulture,
                UITranslator.GetString((ProFitStringKeys)1728176), GetACurrentFittingInstrument().ModelAndTargetParameters.AverageInputLevel);


        private DelegateCommand? _clickSoftInputLevelCommand;
        public DelegateCommand ClickSoftInputLevelCommand
        {
            get => _clickSoftInputLevelCommand ??= CreateInputLevelClickCommand(CurveInputLevel.Soft);
        }

        public string SoftButtonTooltip
             => string.Format(System.Globalization.CultureInfo.CurrentCulture,
                UITranslator.GetString((ProFitStringKeys)1723841), GetACurrentFittingInstrument().ModelAndTargetParameters.SoftInputLevel);

        /// <summary>
        /// When the target input levels are changed from the performance tab, refresh the tooltip text on the buttons
        /// </summary>
        public void OnTargetInputLevelsChanged()
        {
            OnPropertyChanged(nameof(SoftButtonTooltip));
            OnPropertyChanged(nameof(AvgButtonTooltip));
            OnPropertyChanged(nameof(LoudButtonTooltip));
        }

        private DelegateCommand? _clickMaxOutputInputLevelCommand;
        public DelegateCommand ClickMaxOutputInputLevelCommand
        {
            get => _clickMaxOutputInputLevelCommand ??= CreateInputLevelClickCommand(CurveInputLevel.MaxOutput);
        }

        private DelegateCommand? _clickAllInputLevelsCommand;

        /// <summary>
        /// Command to toggle the selection of all cells in the table (excluding dummies)
        /// </summary>
        public DelegateCommand ClickAllInputLevelsCommand
        {
            get => _clickAllInputLevelsCommand ??= new DelegateCommand(obj =>
            {
                using (FineTuningSelectionManager.AcquireSuppressSelectionChangedContext())
                {
                    FineTuningSelectionManager.DeselectAllCells();
                    // The whole-table toggle also starts from a cleared selection.
                    FineTuningSelectionManager.ToggleSelectAllCells();
                }

                RecalcSelectedCellsForUpDownButton();
            });
        }
        #endregion
        internal FittingSide GetSupportedAndCompatibleSideFromCurrentSide()
        {
            // Both sides are used only when the pair is binaurally compatible and both current
            // presets are visible. Otherwise only CurrentSide is used.
            if (SupportedSide == FittingSide.Binaural)
            {
                // Check if binaurally incompatible then use the preset index to determine if it's supported
                if (!ViewModelContext.BinauralCompatibilityProvider.IsBinaurallyIncompatible &&
                    PresetUtils.ContainsVisiblePresetIndex(ViewModelContext.RightInstrument.VirtualHearingAid, ViewModelContext.RightInstrument.CurrentPresetIndex) &&
                    PresetUtils.ContainsVisiblePresetIndex(ViewModelContext.LeftInstrument.VirtualHearingAid, ViewModelContext.LeftInstrument.CurrentPresetIndex))
                {
                    //Binaurally compatible a pair can exist that has the same programs
                    return FittingSide.Binaural;
                }

                return CurrentSide;
            }
            // If only one side is supported, that side is returned whatever CurrentSide is.
            return SupportedSide;
        }
    }
}
