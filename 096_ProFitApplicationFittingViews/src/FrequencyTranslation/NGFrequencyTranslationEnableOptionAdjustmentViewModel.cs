/*
 * Option view model for the frequency lowering enable choice that gives each choice a fixed
 * translated tooltip in place of the default one.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using System;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FrequencyTranslation
{
	public class NGFrequencyTranslationEnableOptionAdjustmentViewModel : OptionAdjustmentViewModel<bool>
	{
		public NGFrequencyTranslationEnableOptionAdjustmentViewModel(OptionAdjustmentMediator<bool> mediator, FittingSide side, IAdjustment<bool> adjustment, ToolTipSource toolTipSource, Func<IEnumerable<NGIOptionAdjustmentChoice<bool>>, IEnumerable<NGIOptionAdjustmentChoice<bool>>> sortChoices, IAdjustment<EnvironmentName> presetEnvironmentAdjustment)
			: base(mediator, side, adjustment, toolTipSource, sortChoices, presetEnvironmentAdjustment, true)
		{
		}

		/// <summary>
		/// The base refresh can recreate the choices, so the tooltip function is attached again to
		/// every choice afterwards; the cast requires each choice to be an
		/// OptionAdjustmentChoice&lt;bool&gt;.
		/// </summary>
		public override void RefreshAvailableChoices(bool forceChoiceRecreation)
		{
			base.RefreshAvailableChoices(forceChoiceRecreation);

			foreach (NGIOptionAdjustmentChoice<bool> choice in AvailableChoices)
			{
				((OptionAdjustmentChoice<bool>)choice).GetToolTip = GetToolTip;
			}
		}

		/// <summary>
		/// Index 1 gives the not-enabled text and any other index the enabled text; the side
		/// argument is not used.
		/// </summary>
		private string GetToolTip(OptionAdjustmentChoice<bool> choice, string toolTipSide)
		{
			return choice.Index == 1 ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FTBandwidthIsNotEnableForFrequencyLowering) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FTBandwidthIsEnableForFrequencyLowering);
		}
	}
}
