/*
 * Mediates an integer attenuation limit option and keeps all base mediator behaviour except one:
 * it always tells the base to ignore temporary non-matching choice counts.
 */
using System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FineTuning;

public class RegularAttenuationLimitAdjustmentMediator : OptionAdjustmentMediator<int>
{
	public RegularAttenuationLimitAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> optionAdjustmentInfos, IEventTransactionManager eventTransactionManager)
		: base(applyChangesBinaurally, optionAdjustmentInfos, eventTransactionManager)
	{
	}

	/// <summary>
	/// This constant true is the only behaviour this mediator adds to the base.
	/// </summary>
	public override bool IgnoreTemporaryNonMatchingChoiceCount()
	{
		return true;
	}
}
