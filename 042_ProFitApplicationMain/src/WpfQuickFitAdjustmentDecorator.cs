/*
 * Adds nothing to the response-curve decorator base, so this view uses its Decorate, UnDecorate
 * and selection handling unchanged.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.Main.Patterns;

namespace ProFit.Application.Main
{
    public class WpfQuickFitAdjustmentDecorator : WpfResponseCurvePanelAdjustmentDecoratorBase
    {
        public WpfQuickFitAdjustmentDecorator(FittingGraphViewModel leftVM, FittingGraphViewModel rightVM,
            ProFitFittingController controller, WPFMainGraphDecorator mainGraphDecorator, VisualCuesMediatorManager visualCuesMediatorManager) : 
            base(leftVM, rightVM, controller, mainGraphDecorator, visualCuesMediatorManager)
        {
        }
    }
}
