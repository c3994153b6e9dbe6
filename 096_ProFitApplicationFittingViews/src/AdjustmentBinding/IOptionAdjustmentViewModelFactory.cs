/*
 * Builds option adjustment view models for value type T. A mediator is built from both sides'
 * adjustment infos, and each side's view model takes that mediator. The binaural view model
 * combines the pair of side view models. Settable properties configure the name, the tooltip
 * source and whether the two sides may differ.
 */
using System;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public interface IOptionAdjustmentViewModelFactory<T>
	{
		string AdjustmentName { get; set; }
		ToolTipSource ChoiceToolTipSource { get; set; }
		bool AreBinauralDifferencesSupported { get; set; }
		OptionAdjustmentViewModel<T> CreateOptionAdjustmentViewModel(IFittingInstrument fi, OptionAdjustmentMediator<T> mediator, AdjustmentInfo<T> adjustmentInfo);
		OptionAdjustmentMediator<T> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<T>> optionAdjustmentInfos, IEventTransactionManager eventTransactionManager);
		BinauralOptionAdjustmentViewModel<T> CreateBinauralOptionAdjustmentViewModel(Pair<OptionAdjustmentViewModel<T>> optionContexts, OptionAdjustmentMediator<T> mediator);
	}
}
