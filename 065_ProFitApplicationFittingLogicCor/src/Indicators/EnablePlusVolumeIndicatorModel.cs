/*
 * Composite indicator model that also exposes an enable indicator event and a volume label. It
 * takes both from its indicator group when constructed; the container builds it for groups that
 * match the enable-plus-volume check.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace ProFit.Application.FittingLogicCore.Indicators
{
    public class EnablePlusVolumeIndicatorModel : CompositeIndicatorModel
    {
        #region Construction

        public EnablePlusVolumeIndicatorModel( IndicatorGroup indicatorGroup, IList<IndicatorAttributes> indicatorAttributes ) : base( indicatorGroup, indicatorAttributes )
        {
            // Both values are fixed at construction from the group and never change afterwards.
            EnableIndicatorID = IndicatorGroup.GetEnableIndicator();
            VolumeLabel = IndicatorGroup.ToVolumeLabel();
        }

        #endregion

        #region Properties

        public IndicatorEvent EnableIndicatorID { get; }
        public string VolumeLabel { get; }

        #endregion
    }
}
