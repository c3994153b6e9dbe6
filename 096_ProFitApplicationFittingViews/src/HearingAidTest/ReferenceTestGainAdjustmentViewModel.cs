/*
 * Builds and exposes the reference-test gain controls for one or both ears of a fitting. The
 * static CreateVM factory picks each instrument's gain adjustment, using the reference-test gain
 * feature if present and otherwise the volume-control gain. It wraps that adjustment in per-side
 * position view models for the base class, and in up/down view models gathered into a binaural
 * wrapper. The increment and decrement commands are routed to the left, right or combined up/down
 * adjustment according to CurrentSide. Dispose releases the up/down wrapper before base disposal
 * runs.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.HearingAid;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Text;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.HearingAidTest
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ReferenceTestGainAdjustmentViewModel : BinauralPositionMemoryAdjustmentViewModel
    {
        /// <summary>
        /// Owned by this instance. It is null when CreateVM found neither side included, and it is
        /// set to null after Dispose.
        /// </summary>
        UpDownBinauralAdjustmentViewModel _binauralUpDownAdjustmentViewModel;

        [ImportingConstructor]
        public ReferenceTestGainAdjustmentViewModel(Pair<IPositionAdjustmentViewModel> positionAdjustmentViewModels,
                                                    UpDownBinauralAdjustmentViewModel binauralUpDownAdjustmentViewModel,
                                                    FittingSide side)
            : base(positionAdjustmentViewModels.Left, positionAdjustmentViewModels.Right)
        {
            // CurrentSide decides which up/down adjustment the command properties hand out.
            this.CurrentSide = side;
            this._binauralUpDownAdjustmentViewModel = binauralUpDownAdjustmentViewModel;
            
            FlipIncreaseDecreaseUndoText = true;

        }

        public override void Dispose()
        {
            if (_binauralUpDownAdjustmentViewModel != null)
            {
                // Setting the field to null makes a second Dispose skip the release, and makes
                // both command properties return null afterwards.
                AdjustmentBindingUtilities.AttemptDispose(_binauralUpDownAdjustmentViewModel);
                _binauralUpDownAdjustmentViewModel = null;
            }
            base.Dispose();
        }

        public UpDownBinauralAdjustmentViewModel BinauralUpDownAdjustmentViewModel
        {
            get { return _binauralUpDownAdjustmentViewModel; }
        }

        public ICommand IncrementCommand
        {
            get
            {
                if (this.BinauralUpDownAdjustmentViewModel == null)
                {
                    return null;
                }
                else
                {
                    // Starts from the combined adjustment, which is kept when CurrentSide is
                    // neither Left nor Right. When built by CreateVM, that combined adjustment is
                    // null unless both ears had an up/down view model.
                    IUpDownAdjustmentViewModel adjustment = this.BinauralUpDownAdjustmentViewModel.BinauralAdjustment;

                    switch (this.CurrentSide)
                    {
                        case FittingSide.Right:
                            {
                                adjustment = this.BinauralUpDownAdjustmentViewModel.RightAdjustment;

                                break;
                            }
                        case FittingSide.Left:
                            {
                                adjustment = this.BinauralUpDownAdjustmentViewModel.LeftAdjustment;

                                break;
                            }
                    }

                    // Returns null rather than throwing when the chosen side has no adjustment.
                    // For example, CurrentSide Left with LeftAdjustment null gives a null command.
                    return adjustment != null ? adjustment.IncrementCommand.BasicCommand : null;
                }

            }

        }

        public ICommand DecrementCommand
        {
            get
            {
                if (this.BinauralUpDownAdjustmentViewModel == null)
                {
                    return null;
                }
                else
                {
                    IUpDownAdjustmentViewModel adjustment = this.BinauralUpDownAdjustmentViewModel.BinauralAdjustment;

                    switch (this.CurrentSide)
                    {
                        case FittingSide.Right:
                            {
                                adjustment = this.BinauralUpDownAdjustmentViewModel.RightAdjustment;

                                break;
                            }
                        case FittingSide.Left:
                            {
                                adjustment = this.BinauralUpDownAdjustmentViewModel.LeftAdjustment;

                                break;
                            }
                    }

                    // Uses the same side selection as IncrementCommand, so up and down act on one
                    // adjustment.
                    return adjustment != null ? adjustment.DecrementCommand.BasicCommand : null;
                }

            }
        }

        public string IncrementToolTipText
        {
            // Joins two translated strings with a space. The words come from UITranslator, and
            // InvariantCulture only governs the format string.
            get { return string.Format(CultureInfo.InvariantCulture, "{0} {1}", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UI_Increment), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UI_ReferenceTest_Gain)); }
        }

        public string DecrementToolTipText
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0} {1}", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UI_Decrement), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UI_ReferenceTest_Gain)); }
        }

        /// <summary>
        /// leftFI is dereferenced only when the left side is included, and likewise rightFI, so the
        /// instrument for an excluded side may be null.
        /// </summary>
        public static ReferenceTestGainAdjustmentViewModel CreateVM(IFittingInstrument leftFI, IFittingInstrument rightFI, FittingSide currentSide, int currentPresetIndex, IEventTransactionManager eventTransactionManager)
        {

            Pair<IPositionAdjustmentViewModel> adjustmentVM = new Pair<IPositionAdjustmentViewModel>();
            
            // An excluded side gets a null position view model, which the constructor passes to
            // the base as that side's entry.
            adjustmentVM[FittingSide.Left] = currentSide.IsSideIncluded(FittingSide.Left) ? CreateSideGainPositionVM(leftFI.VirtualHearingAid, FittingSide.Left, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UI_ReferenceTest_Gain), currentPresetIndex) : null;

            adjustmentVM[FittingSide.Right] = currentSide.IsSideIncluded(FittingSide.Right) ? CreateSideGainPositionVM(rightFI.VirtualHearingAid, FittingSide.Right, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UI_ReferenceTest_Gain), currentPresetIndex) : null;
            

            // The preset index also serves as the memory index for the up/down models, so both
            // kinds of control act on the same preset.
            UpDownBinauralAdjustmentViewModel binauralAdjustmentVM = CreateBinauralGainUpDownVM(leftFI, rightFI, currentSide, currentPresetIndex, eventTransactionManager);
            return new ReferenceTestGainAdjustmentViewModel(adjustmentVM, binauralAdjustmentVM, currentSide);
        }

        private static UpDownBinauralAdjustmentViewModel CreateBinauralGainUpDownVM(IFittingInstrument leftFI, IFittingInstrument rightFI, FittingSide currentSide, int currentMemoryIndex, IEventTransactionManager eventTransactionManager)
        {
            IUpDownAdjustmentViewModel leftUpDown = null;
            IUpDownAdjustmentViewModel rightUpDown = null;

            if (currentSide.IsSideIncluded(FittingSide.Left))
            {

                leftUpDown = CreateUpDownVM(leftFI, string.Empty, currentMemoryIndex);
            }

            if (currentSide.IsSideIncluded(FittingSide.Right))
            {
                rightUpDown = CreateUpDownVM(rightFI, string.Empty, currentMemoryIndex);
            }
            

            // With neither side included there is no wrapper, and both commands then return null.
            if (rightUpDown == null && leftUpDown == null)
            {
                return null;
            }

            UpDownBinauralAdjustmentViewModel result = new UpDownBinauralAdjustmentViewModel() { LeftAdjustment = leftUpDown, RightAdjustment = rightUpDown };

            // The combined adjustment exists only when both ears are included. For example,
            // CurrentSide Left gives LeftAdjustment set, with RightAdjustment and
            // BinauralAdjustment both null.
            if (rightUpDown != null && leftUpDown != null)
            {
                result.BinauralAdjustment = new LeftRightCombinedUpDownAdjustmentViewModel(eventTransactionManager, new Pair<IUpDownAdjustmentViewModel>(leftUpDown, rightUpDown));
            }

            return result;

        }

        /// <summary>
        /// Prefers the reference-test gain over the primary volume-control gain. It returns null
        /// when the aid is null or when neither component lookup yields an adjustment.
        /// </summary>
        public static IAdjustment<int> GetGainAdjustment(IVirtualHearingAid vha)
        {
            if (vha == null)
            {
                return null;
            }

            IAdjustment<int> referenceTestGainAdjustment = vha.GetComponent<IReferenceTestVolumeControlFeature>()?.ReferenceTestGain;
            IAdjustment<int> primaryGainAdjustment = vha.GetComponent<IVolumeControlFeature>()?.Gain;

            return referenceTestGainAdjustment ?? primaryGainAdjustment;
        }

        private static IUpDownAdjustmentViewModel CreateUpDownVM(IFittingInstrument fi, string tooltip, int presetIndex)
        {
            // The adjustment info always carries an empty label, and the tooltip argument is
            // passed through unchanged; callers here pass an empty string.
            return new UpDownAdjustmentViewModelFactory<int>().CreateUpDownAdjustmentViewModel(
                fi, new AdjustmentInfo<int>(GetGainAdjustment(fi.VirtualHearingAid), presetIndex, string.Empty, true),
                tooltip, null
                );
        }

        private static PositionAdjustmentViewModel<int> CreateSideGainPositionVM(IVirtualHearingAid vha, FittingSide side, string tooltip, int presetIndex)
        {
            // get the memory environment adjustment
            var environmentsAdjustment = PresetUtils.GetEnvironmentsAdjustment(vha, presetIndex);

            return new PositionAdjustmentViewModel<int>
                (vha, side,
                 new AdjustmentInfo<int>(GetGainAdjustment(vha), presetIndex, string.Empty, true), tooltip, environmentsAdjustment, null
                 );
        }
    }
}
