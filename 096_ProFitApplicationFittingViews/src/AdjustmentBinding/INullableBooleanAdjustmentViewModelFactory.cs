/*
 * Works like the boolean factory, but for adjustments whose values are carried as
 * AdjustmentInfo<int>. A mediator is built from both sides' infos. Each side's
 * NullableBooleanAdjustmentViewModel takes that mediator. The binaural view model then combines
 * the mediator with the right and left view models. The int-typed infos flow through the whole
 * chain.
 */
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public interface INullableBooleanAdjustmentViewModelFactory
	{
		string Name { get; set; }
		GetToolTip<int> GetToolTip { get; }
		NullableBooleanAdjustmentViewModel CreateBooleanAdjustmentViewModel(IFittingInstrument fi, NullableBooleanAdjustmentMediator mediator, FittingSide side, AdjustmentInfo<int> adjustmentInfo);
		NullableBooleanAdjustmentMediator CreateBooleanAdjustmentMediator(System.Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> booleanAdjustmentInfos, IEventTransactionManager eventTransactionManager);
		INullableBooleanAdjustmentViewModel CreateBinauralBooleanAdjustmentViewModel(NullableBooleanAdjustmentMediator mediator, NullableBooleanAdjustmentViewModel rightContext, NullableBooleanAdjustmentViewModel leftContext);
	}
}
