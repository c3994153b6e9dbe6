/*
 * Integer position view model for frequency translation whose tooltip combines a translated
 * bandwidth text with the side text. The constructor fetches the environments adjustment for the
 * adjustment info's preset index and passes the info's undo text function to the base class.
 */
using System.Globalization;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FrequencyTranslation
{
    public class FrequencyTranslationPositionAdjustmentViewModel : PositionAdjustmentViewModel<int>
    {
        public FrequencyTranslationPositionAdjustmentViewModel(IVirtualHearingAid vha, FittingSide side, AdjustmentInfo<int> adjustmentInfo, string toolTipTextBase) : base(vha, side, adjustmentInfo, toolTipTextBase, PresetUtils.GetEnvironmentsAdjustment(vha, adjustmentInfo.PresetIndex), adjustmentInfo.GetUndoText)
        {
        }

        public override string ToolTipText => 
        string.Format(CultureInfo.CurrentCulture, "{0} {1}", GetPerformanceStringForPosition(Value), AdjustmentBindingUtilities.GetSideText(Side));

        /// <summary>
        /// Inserts the base class's text for the current Value into the translated ADJ_FTBW_X
        /// format string.
        /// </summary>
        public override string GetPerformanceStringForPosition(int positionIndex)
        {
            return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.ADJ_FTBW_X), base.GetPerformanceStringForPosition(Value));
        }

        /// <summary>
        /// ToolTipText is computed on each read, so raising its change after every position change
        /// lets bindings show the new value.
        /// </summary>
        public override void OnPositionChanged(object sender, PositionChangedEventArgs<int> e)
        {
            base.OnPositionChanged(sender, e);
            OnPropertyChanged("ToolTipText");
        }
	}
}
