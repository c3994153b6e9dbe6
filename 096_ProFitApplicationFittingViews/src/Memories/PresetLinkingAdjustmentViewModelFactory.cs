/*
 * Builds preset linking view models for boolean adjustments, using OR mode when both sides are
 * combined. Per-side creation looks up the preset's environment adjustment only when the
 * adjustment info tracks preset enabling. It also wraps the settable GetToolTip callback so that
 * it receives an AdjustmentInfo rebuilt with that preset index.
 */
namespace ProFit.Application.FittingViews.Memories
{
    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingViews.AdjustmentBinding;
    using ProFit.Controls.General.WPF;
    using ProFit.Framework.Components;
    using ProFit.Framework.Utils;

    /// <summary>
    /// Path for the Preset Adjustment View Model Factory.
    /// </summary>
    internal class PresetLinkingAdjustmentViewModelFactory : BooleanAdjustmentViewModelFactory
    {
        public PresetLinkingAdjustmentViewModelFactory()
            : base(BinauralIsSelectedMode.OR)
        {
        }

        /// <summary>
        /// The wrapping callback calls this directly, so it must be set before a created view model
        /// asks for a tool tip.
        /// </summary>
        public GetToolTipFromAdjustmentInfo<bool> GetToolTip { get; set; }

        public override IBooleanAdjustmentViewModel CreateBinauralBooleanAdjustmentViewModel(BooleanAdjustmentMediator mediator, BooleanAdjustmentViewModel rightContext, BooleanAdjustmentViewModel leftContext)
        {
            return base.CreateBinauralBooleanAdjustmentViewModel(mediator, rightContext, leftContext);
        }

        public override BooleanAdjustmentViewModel CreateBooleanAdjustmentViewModel(IFittingInstrument fi, BooleanAdjustmentMediator mediator, FittingSide side, AdjustmentInfo<bool> adjustmentInfo)
        {
            // When the info does not track preset enabling, no environment adjustment is looked up
            // and null is passed on.
            var presetAdj = adjustmentInfo.TracksPresetEnabled ? PresetUtils.GetEnvironmentsAdjustment(fi.VirtualHearingAid, adjustmentInfo.PresetIndex) : null;
            return new PresetLinkingAdjustmentViewModel(mediator, side, adjustmentInfo.Adjustment, this.Name, this.CreateGetToolTipCallback(adjustmentInfo.PresetIndex), presetAdj);
        }

        private GetToolTip<bool> CreateGetToolTipCallback(int preset)
        {
            // Wrap the passed in callback and convert the AdjustmentInfo to just an adjustment.
            // Additionally pass in the preset index to the AdjustmentInfo
            return (adj, side) => this.GetToolTip(new AdjustmentInfo<bool>(adj, preset, string.Empty, true), side);
        }
    }
}
