/*
 * Composite indicator model for the volume control group; it forwards the group and attributes
 * unchanged.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore.Indicators
{
	public class VolumeControlIndicatorModel : CompositeIndicatorModel
	{
		public VolumeControlIndicatorModel(IndicatorGroup indicatorGroup, IList<IndicatorAttributes> indicatorAttributes) : base(indicatorGroup, indicatorAttributes)
		{
		}
	}
}
