/*
 * Frequency-fitting variant of the response-curve decorator. Each curve's temporary whole-curve
 * highlight follows whether its mediator has a selection or a fully highlighted curve, and
 * unhighlighted segments are drawn at a third of full opacity. UnDecorate puts handles and
 * whole-curve highlighting back to the values the shared Decorate sets, then runs the base
 * teardown.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.Main.Patterns;

namespace ProFit.Application.Main
{
    public class WpfFrequencyFittingAdjustmentDecorator : WpfResponseCurvePanelAdjustmentDecoratorBase
    {
        public WpfFrequencyFittingAdjustmentDecorator(FittingGraphViewModel leftVM, FittingGraphViewModel rightVM,
            ProFitFittingController controller, WPFMainGraphDecorator mainGraphDecorator, VisualCuesMediatorManager visualCuesMediatorManager) :
            base(leftVM, rightVM, controller, mainGraphDecorator, visualCuesMediatorManager)
        {
        }

        public override void Decorate()
        {
            base.Decorate();
            ForAllResponseCurvesOnAllSides((curveVM) =>
            {
                // Turns off the flag that base Decorate has just set to true. The Temp flag below
                // carries the highlight instead, and the base IsAdjustmentSelectedChanged handler
                // keeps it updated afterwards.
                curveVM.IsWholeCurveHighlighted = false;
                var vcm = GetMediatorFromCurveInputLevel(curveVM.CurveInputLevel);
                // True when the level has a selected adjustment or its curve is marked fully
                // highlighted.
                var isHighlighted = vcm.IsAdjustmentSelected || vcm.FullyHighlightedCurve;
                curveVM.IsWholeCurveHighlightedTemp = isHighlighted;
            });

            foreach (var vm in BothSidesClients.Values)
            {
                if (vm != null)
                {
                    vm.Multicurves.IsWholeCurveHighlighted = false;
                    // Replaces the 1 set by the panel base; the next base Decorate sets it back to
                    // 1.
                    vm.NonHighlightedCurveSegmentOpacity = .33;
                }
            }
        }

        public override void UnDecorate()
        {
            foreach (var vm in BothSidesClients.Values)
            {
                if (vm != null)
                {
                    // Restores the same per-curve defaults the response-curve base Decorate
                    // applies, undoing the highlight change made here.
                    vm.ResponseCurves.ForEachCurveViewModel((curveVM) =>
                    {
                        curveVM.AlwaysShowHandles = false;
                        curveVM.ShowHandles = false;
                        curveVM.ShowHandlesIfSelected = false;
                        curveVM.IsWholeCurveHighlighted = true;
                    });

                    vm.Multicurves.IsWholeCurveHighlighted = true;
                }
            }

            base.UnDecorate();
        }
    }
}
