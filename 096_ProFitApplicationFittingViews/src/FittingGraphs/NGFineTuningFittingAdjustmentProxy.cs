/*
 * Wraps an integer adjustment in the base proxy, adding no behaviour and passing the adjustment
 * straight through.
 */
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.FittingViews.FittingGraphs
{
	internal class NGFineTuningFittingAdjustmentProxy : FittingAdjustmentProxy<int>
	{
		public NGFineTuningFittingAdjustmentProxy(IAdjustment<int> adj) : 
			base(adj)
		{
		}
	}
}
