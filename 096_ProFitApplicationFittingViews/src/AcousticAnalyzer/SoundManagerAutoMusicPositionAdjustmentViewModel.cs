/*
 * Provides the sound manager position view model used for the Music class. It swaps the
 * not-available tooltip for the auto-music text and wraps a bare adjustment before passing it to
 * the base.
 */
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Utils;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    public class SoundManagerAutoMusicPositionAdjustmentViewModel : SoundManagerPositionAdjustmentViewModel
    {
        /// <summary>
        /// The translation is looked up once for each instance, when the object is constructed.
        /// </summary>
        protected override string NotAvailableToolTip { get; } = UITranslator.GetString(ProFitStringKeys.SMA_TOOLTIP_AUTO_MUSIC);

        public SoundManagerAutoMusicPositionAdjustmentViewModel(IVirtualHearingAid vha, Side side, IAdjustment<int> adjustment, string toolTipTextBase,
            IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null)
            : base(vha, side, new AdjustmentInfo<int>(adjustment, string.Empty), toolTipTextBase, presetEnvironmentAdjustment)
        {
        }
    }
}
