/*
 * Composite indicator model for fall-management groups that records whether its group is the
 * manual fall-management one.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore.Indicators
{
    public class FallManagementIndicatorModel : CompositeIndicatorModel
    {
        #region Construction

        public FallManagementIndicatorModel( IndicatorGroup indicatorGroup, IList<IndicatorAttributes> indicatorAttributes ) : base( indicatorGroup, indicatorAttributes )
        {
            // True only for ManualFallManagment; every other fall-management group gives false.
            IsManualAlert = indicatorGroup == IndicatorGroup.ManualFallManagment;
        }

        public bool IsManualAlert { get; }

        #endregion
    }
}
