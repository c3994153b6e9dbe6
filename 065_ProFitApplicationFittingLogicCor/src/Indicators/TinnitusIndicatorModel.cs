/*
 * Composite indicator model for the tinnitus group; it forwards the group and attributes to its
 * base.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore.Indicators
{
  public class TinnitusIndicatorModel : CompositeIndicatorModel
  {
    public TinnitusIndicatorModel(IndicatorGroup indicatorGroup, IList<IndicatorAttributes> indicatorAttributes) : base(indicatorGroup, indicatorAttributes)
    {
    }
  }
}
