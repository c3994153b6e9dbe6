/*
 * Composite indicator model that adds nothing to its base; the container model builds it for the
 * CrosBalance indicator group.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore.Indicators
{
    public class BalanceIndicatorModel : CompositeIndicatorModel
    {
        public BalanceIndicatorModel( IndicatorGroup indicatorGroup, IList<IndicatorAttributes> indicatorAttributes ) : base( indicatorGroup, indicatorAttributes )
        {
        }
    }
}
