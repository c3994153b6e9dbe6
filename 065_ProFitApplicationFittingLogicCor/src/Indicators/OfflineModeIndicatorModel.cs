/*
 * Composite indicator model for the offline mode group; it adds no behaviour and passes everything
 * to its base.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore.Indicators
{
  public class OfflineModeIndicatorModel : CompositeIndicatorModel
  {
    public OfflineModeIndicatorModel(IndicatorGroup indicatorGroup, IList<IndicatorAttributes> indicatorAttributes) : base(indicatorGroup, indicatorAttributes)
    {
    }
  }
}
