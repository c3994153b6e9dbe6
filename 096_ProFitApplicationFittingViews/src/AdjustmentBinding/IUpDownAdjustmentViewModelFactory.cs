/*
 * Creates up/down adjustment view models. One overload wraps a single adjustment info. The other
 * wraps a list of infos with an optional preset environment adjustment. A third method joins a
 * right/left pair of view models under an event transaction manager. The tooltip base is passed
 * both as a fixed string and as a provider function.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public interface IUpDownAdjustmentViewModelFactory<T>
	{
		IUpDownAdjustmentViewModel CreateUpDownAdjustmentViewModel(IFittingInstrument fittingInstrument, AdjustmentInfo<T> adjustment, string toolTipBase, System.Func<string> toolTipBaseProvider);
		IUpDownAdjustmentViewModel CreateUpDownAdjustmentViewModel(IFittingInstrument fittingInstrument, IReadOnlyList<AdjustmentInfo<T>> adjustmentInfos, string toolTipBase, System.Func<string> toolTipBaseProvider, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null);
		LeftRightCombinedUpDownAdjustmentViewModel CreateLeftRightCombinedUpDownAdjustmentViewModel(IEventTransactionManager eventTransactionManager, Pair<IUpDownAdjustmentViewModel> adjustmentViewModels);
	}
}
