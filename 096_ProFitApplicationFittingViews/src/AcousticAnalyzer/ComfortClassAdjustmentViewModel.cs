using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using System.ComponentModel;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Cell view model for the portion of the ACOUSTIC ANALYZER that corresponds
    /// to the "Comfort Classes" grid, for the master adjustments.
    /// 
    /// This wraps two other view models, which calculate the data for rows 1 & 2
    /// of the listed table, which is the left and right side, and displays a cell
    /// that can be expanded to see both the left and right data.
    /// </summary>
    public class ComfortClassAdjustmentViewModel : BinauralPositionMemoryAdjustmentViewModel
    {
        private AcousticAnalyzerCellViewModel _cellViewModel;

        private readonly bool _isLeftPresetAvailable;
        private readonly bool _isRightPresetAvailable;
        private readonly bool _isCustomPreset;

        /// <summary>
        /// Shown for a side whose preset is disabled.
        /// </summary>
        private const string DISABLED_DATA_TEXT = "---";


        public ComfortClassAdjustmentViewModel(IPositionAdjustmentViewModel leftVM,
            IPositionAdjustmentViewModel rightVM, UpDownBinauralAdjustmentViewModel upDownBinauralVM,
            FittingSide currentSide,
            AdjustmentClassType classType, int memoryIndex, bool isLeftPresetAvailable, bool isRightPresetAvailable,
            bool isLeftPresetEnabled, bool isRightPresetEnabled, bool isCustomPreset)
            : base(leftVM, rightVM)
        {
            CurrentSide = currentSide;
            ClassType = classType;
            PresetIndex = memoryIndex;
            IsLeftPresetEnabled = isLeftPresetEnabled;
            IsRightPresetEnabled = isRightPresetEnabled;

            _isLeftPresetAvailable = isLeftPresetAvailable;
            _isRightPresetAvailable = isRightPresetAvailable;
            _isCustomPreset = isCustomPreset;

            // Builds the cell before subscribing, so the cell exists as soon as the constructor
            // returns.
            UpdateCellViewModel();

            if (RightAdjustment != null)
            {
                RightAdjustment.PropertyChanged += Adjustment_PropertyChanged;
            }
            if (LeftAdjustment != null)
            {
                LeftAdjustment.PropertyChanged += Adjustment_PropertyChanged;
            }
            UpDownBinauralVM = upDownBinauralVM;
        }

        public AcousticAnalyzerCellViewModel CellViewModel
        {
            get { return _cellViewModel; }
            set
            {
                if (_cellViewModel != value)
                {
                    _cellViewModel = value;
                    OnPropertyChanged("CellViewModel");
                }
            }
        }

        public UpDownBinauralAdjustmentViewModel UpDownBinauralVM { get; private set; }

        public AdjustmentClassType ClassType { get; private set; }

        public int PresetIndex { get; private set; }

        /// <summary>
        /// Enabled when any side included in CurrentSide has its preset enabled; in BINAURAL one
        /// enabled side is enough.
        /// </summary>
        public bool IsPresetEnabled
        {
            get
            {
                return (CurrentSide.IsSideIncluded(FittingSide.Left) && IsLeftPresetEnabled)
                       || (CurrentSide.IsSideIncluded(FittingSide.Right) && IsRightPresetEnabled);
            }
        }


        public bool IsLeftPresetEnabled { get; set; }

        public bool IsRightPresetEnabled { get; set; }

        public bool IsCellEnabled { get { return IsPresetEnabled; } }

        private void Adjustment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only value and enabled-state changes affect the text and tooltips, so other property
            // changes do not rebuild the cell.
            if (e.PropertyName == "Value" || e.PropertyName=="IsEnabled")
            {
                UpdateCellViewModel();
            }
        }

        /// <summary>
        /// Spatial adaptation with exactly one side present and that side disabled; used below to
        /// grey out both halves of a binaural cell.
        /// </summary>
        private bool SpatialAdaptationSpecialCircumstanceApplies()
        {
            // if exactly one is null and the other is disabled, return true
            if (ClassType == AdjustmentClassType.SpatialAdaptation
                && (RightAdjustment == null || LeftAdjustment == null)
                && (RightAdjustment != null || LeftAdjustment != null)
                && (RightAdjustment?.IsEnabled == false || LeftAdjustment?.IsEnabled == false))
            {
                return true;
            }
            return false;
        }

        private bool ShouldDisplayNaInsteadOfOff()
        {
            // this is a circumstance where theres only one enabled adjustment,
            // but we really want the one thats disabled to be represented with the n/a text (it has been a strict requirement)
            return ClassType == AdjustmentClassType.SpatialAdaptation
                   && ((RightAdjustment == null) ^ (LeftAdjustment == null))
                   && (_isLeftPresetAvailable && _isRightPresetAvailable);
        }
        /// <summary>
        /// Each side resolves in order: disabled preset shows "---", a present adjustment shows its
        /// selection text and tooltip, a missing one shows the gray mixed text. The result is
        /// replaced as a whole so CellViewModel raises one change.
        /// </summary>
        protected void UpdateCellViewModel()
        {
            // Create the cell VM contents.

            AcousticAnalyzerCellViewModel avm = new AcousticAnalyzerCellViewModel();

            string rightDisplayText = string.Empty;
            string rightToolTip = null;
            bool rightToolTipEnabled = false;
            if (!IsRightPresetEnabled)
            {
                rightDisplayText = DISABLED_DATA_TEXT;

            }
            else if (RightAdjustment != null)
            {

                rightDisplayText = GetDisplayTextForEnabledPreset(FittingSide.Right);
                rightToolTip = GetTooltipTextForEnabledPreset(FittingSide.Right);
                rightToolTipEnabled = !string.IsNullOrEmpty(rightToolTip);


                // Both side adjustments must be present to reach here, but this condition needs
                // exactly one missing, so this override cannot apply in this branch.
                if (ShouldDisplayNaInsteadOfOff())
                {
                    rightDisplayText = UITranslator.GetString(ProFitStringKeys.AA_GrayMixed);
                }
            }
            else
            {
                rightDisplayText = UITranslator.GetString(ProFitStringKeys.AA_GrayMixed);

            }
            string leftDisplayText = string.Empty;
            string leftToolTip = null;
            bool leftToolTipEnabled = false;
            if (!IsLeftPresetEnabled)
            {
                leftDisplayText = DISABLED_DATA_TEXT;
            }
            else if (LeftAdjustment != null)
            {
                leftDisplayText = GetDisplayTextForEnabledPreset(FittingSide.Left);
                leftToolTip = GetTooltipTextForEnabledPreset(FittingSide.Left);
                leftToolTipEnabled = !string.IsNullOrEmpty(leftToolTip);

                if (ShouldDisplayNaInsteadOfOff())
                {
                    leftDisplayText = UITranslator.GetString(ProFitStringKeys.AA_GrayMixed);
                }
            }
            else
            {
                leftDisplayText = UITranslator.GetString(ProFitStringKeys.AA_GrayMixed);
            }

            if (CurrentSide == FittingSide.Binaural)
            {
                // A cell to be displayed normally contains only normal Text and ToolTip.
                // A cell to be displayed midway has left text (determined by leftDisplayText)
                // and right text (determined by rightDisplayText) and left tool tip (determined by leftToolTip)
                // and right tool tip (determined by rightToolTip). Here, the view model gets initialized with
                // text and tooltip if the left and right text are the same; otherwise, the view model gets initialized
                // with both left and right info.

                if (SpatialAdaptationSpecialCircumstanceApplies())
                {
                    // if the preset is not available, let the code drop down to using r and l values
                    // if they are available, be greyed out
                    if (!IsLeftPresetEnabled && !IsRightPresetEnabled)
                    {
                        // Both presets disabled shows "---" on both halves; otherwise both halves
                        // show gray mixed, making the texts equal so the normal cell branch below
                        // is taken.
                        rightDisplayText = leftDisplayText = DISABLED_DATA_TEXT;
                    }
                    else
                    {
                        rightDisplayText = leftDisplayText = UITranslator.GetString(ProFitStringKeys.AA_GrayMixed);
                    }
                }


                // Equal texts collapse into one normal cell; the right tooltip wins when it is
                // non-empty, otherwise the left one is used.
                if (rightDisplayText == leftDisplayText)
                {
                    avm.ShowNormal = true;
                    avm.Text = rightDisplayText;
                    FittingSide currentToolTipSide =
                            (rightToolTip != null && rightToolTip != string.Empty) ? FittingSide.Right : FittingSide.Left;

                    avm.ToolTip = currentToolTipSide == FittingSide.Right ? rightToolTip : leftToolTip;
                    avm.ToolTipEnabled = currentToolTipSide == FittingSide.Right ? rightToolTipEnabled : leftToolTipEnabled;
                }
                else if (_isRightPresetAvailable && !_isLeftPresetAvailable)
                {
                    avm.ShowRightOnly = true;
                    avm.RightText = rightDisplayText;
                    avm.RightToolTip = rightToolTip;
                    avm.RightToolTipEnabled = rightToolTipEnabled;
                }
                else if (!_isRightPresetAvailable && _isLeftPresetAvailable)
                {
                    avm.ShowLeftOnly = true;
                    avm.LeftText = leftDisplayText;
                    avm.LeftToolTip = leftToolTip;
                    avm.LeftToolTipEnabled = leftToolTipEnabled;
                }
                else
                {
                    avm.ShowMixed = true;
                    avm.RightText = rightDisplayText;
                    avm.RightToolTip = rightToolTip;
                    avm.RightToolTipEnabled = rightToolTipEnabled;
                    avm.LeftText = leftDisplayText;
                    avm.LeftToolTip = leftToolTip;
                    avm.LeftToolTipEnabled = leftToolTipEnabled;
                }


            }
            else if (CurrentSide == FittingSide.Right)
            {
                avm.ShowNormal = true;
                avm.Text = rightDisplayText;
                avm.ToolTip = rightToolTip;
                avm.ToolTipEnabled = rightToolTipEnabled;
            }
            else if (CurrentSide == FittingSide.Left)
            {
                avm.ShowNormal = true;
                avm.Text = leftDisplayText;
                avm.ToolTip = leftToolTip;
                avm.ToolTipEnabled = leftToolTipEnabled;
            }

            CellViewModel = avm;
        }

        protected virtual string GetDisplayTextForEnabledPreset(FittingSide side)
        {
            var vm = side == FittingSide.Right ? RightAdjustment : LeftAdjustment;
            return vm.CurrentSelectionText;
        }

        protected virtual string GetTooltipTextForEnabledPreset(FittingSide side)
        {
            var vm = side == FittingSide.Right ? RightAdjustment : LeftAdjustment;
            // Called only when the side's adjustment is non-null; the current value is passed as
            // the position index.
            return vm.GetToolTipForPosition(vm.Value);

        }

        /// <summary>
        /// Unhooks handlers before disposing the base so the side view models no longer call back
        /// into this cell.
        /// </summary>
        public override void Dispose()
        {
            if (RightAdjustment != null)
            {
                RightAdjustment.PropertyChanged -= Adjustment_PropertyChanged;
            }
            if (LeftAdjustment != null)
            {
                LeftAdjustment.PropertyChanged -= Adjustment_PropertyChanged;
            }
            if (UpDownBinauralVM != null)
            {
                UpDownBinauralVM.Dispose();
            }
            base.Dispose();
        }


    }
}
