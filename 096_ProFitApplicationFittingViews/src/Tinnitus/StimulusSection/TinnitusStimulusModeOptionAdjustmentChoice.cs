/*
 * Provides the choice item for tinnitus stimulus mode options, whose tooltip text is shown only
 * while the choice is disabled.
 */
using System.Windows;

using PRINOZO.VirtualFitting.Features.Tinnitus;

using ProFit.Application.FittingViews.AdjustmentBinding;

namespace ProFit.Application.FittingViews.Tinnitus.StimulusSection
{
    public class TinnitusStimulusModeOptionAdjustmentChoice : OptionAdjustmentChoice<TinnitusStimulusMode>
    {
		/// <summary>
		/// Empty while enabled; otherwise the text comes from GetToolTip for this choice's side.
		/// </summary>
		public override string ToolTip
		{
			get
			{
				// distinctly and deliberately not checking IsVisible
				return this.IsEnabled ? string.Empty : GetToolTip(this, this.GetToolTipSide());
			}
		}
	}
}
