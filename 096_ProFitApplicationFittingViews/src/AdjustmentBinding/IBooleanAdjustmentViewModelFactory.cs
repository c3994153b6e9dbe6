/*
 * Builds boolean adjustment view models in a fixed order. First a mediator is created from the
 * pair of side adjustment infos. Then one view model is created per side, each taking that
 * mediator. Last, a binaural view model wraps the mediator together with the right and left view
 * models. The parameters force this order, because each step needs what the step before returns.
 */
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public interface IBooleanAdjustmentViewModelFactory
	{
		string Name { get; set; }
		GetToolTip<bool> GetToolTip { get; }
		BooleanAdjustmentViewModel CreateBooleanAdjustmentViewModel(IFittingInstrument fi, BooleanAdjustmentMediator mediator, FittingSide side, AdjustmentInfo<bool> adjustmentconfig);
		BooleanAdjustmentMediator CreateBooleanAdjustmentMediator(System.Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<bool>> booleanAdjustmentInfos, IEventTransactionManager eventTransactionManager);
		IBooleanAdjustmentViewModel CreateBinauralBooleanAdjustmentViewModel(BooleanAdjustmentMediator mediator, BooleanAdjustmentViewModel rightContext, BooleanAdjustmentViewModel leftContext);
	}
}
