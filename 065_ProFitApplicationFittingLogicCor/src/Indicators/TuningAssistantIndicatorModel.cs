/*
 * Composite indicator model for the tuning assistant group; it adds no behaviour beyond its base.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore.Indicators
{
  public class TuningAssistantIndicatorModel : CompositeIndicatorModel
  {
    public TuningAssistantIndicatorModel(IndicatorGroup indicatorGroup, IList<IndicatorAttributes> indicatorAttributes) : base(indicatorGroup, indicatorAttributes)
    {
    }
  }
}
