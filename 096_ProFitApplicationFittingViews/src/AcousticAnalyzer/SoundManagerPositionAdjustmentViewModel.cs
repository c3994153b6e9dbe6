/*
 * Position adjustment for integer-valued sound manager settings that shows a "not available" text
 * and tooltip while the adjustment is disabled. The selection text, the per-position performance
 * string and the per-position tooltip each check Adjustment.Enabled first and defer to the base
 * class only when it is enabled.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    public class SoundManagerPositionAdjustmentViewModel : PositionAdjustmentViewModel<int>
    {
        /// <summary>
        /// Virtual so a derived class can supply a different tooltip; the default is translated
        /// once when the instance is created.
        /// </summary>
        protected virtual string NotAvailableToolTip { get; } = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.iLanguage_1727119);
        /// <summary>
        /// Translated once at construction, so a later language change does not alter this
        /// instance's text.
        /// </summary>
        private readonly string _notAvailableString = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.iLanguage_1725341);

        /// <summary>
        /// The side is converted with ToFittingSide for the base; the preset environment adjustment
        /// is optional and defaults to null.
        /// </summary>
        public SoundManagerPositionAdjustmentViewModel(IVirtualHearingAid vha, Side side, AdjustmentInfo<int> adjustment, string toolTipTextBase, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null)
            : base(vha, side.ToFittingSide(), adjustment, toolTipTextBase, presetEnvironmentAdjustment)
        {
        }

        public override string CurrentSelectionText
        {
            get
            {
                // A disabled adjustment shows the "not available" text instead of the current
                // position.
                if (!Adjustment.Enabled)
                {
                    return _notAvailableString;
                }

                return base.CurrentSelectionText;
            }
        }

        public override string GetPerformanceStringForPosition(int positionIndex)
        {
            if (!Adjustment.Enabled)
            {
                return _notAvailableString;
            }

            return base.GetPerformanceStringForPosition(positionIndex);
        }

        public override string GetToolTipForPosition(int positionIndex)
        {
            if (!Adjustment.Enabled)
            {
                // Disabled adjustments use the overridable tooltip rather than the plain "not
                // available" string.
                return NotAvailableToolTip;
            }

            return base.GetToolTipForPosition(positionIndex);
        }
    }
}
