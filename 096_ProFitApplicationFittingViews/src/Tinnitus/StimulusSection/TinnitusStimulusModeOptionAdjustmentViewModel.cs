/*
 * Presents tinnitus stimulus modes as selectable choices through the base option adjustment view
 * model. CreateChoice makes every choice the tooltip-aware tinnitus type. The constructor stores
 * whether Custom may be offered and then rebuilds the choices. IsPositionEnabled lets that flag
 * alone decide the Custom position and leaves every other mode to the base rule.
 */
using System;
using System.Collections.Generic;

using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;

using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Tinnitus.StimulusSection
{
	public class TinnitusStimulusModeOptionAdjustmentViewModel : OptionAdjustmentViewModel<TinnitusStimulusMode>
	{
		private readonly bool _isCustomPositionEnabled;

		protected override NGIOptionAdjustmentChoice<TinnitusStimulusMode> CreateChoice()
		{
			return new TinnitusStimulusModeOptionAdjustmentChoice();
		}
		
		public TinnitusStimulusModeOptionAdjustmentViewModel(
			OptionAdjustmentMediator<TinnitusStimulusMode> mediator,
			FittingSide side,
			IAdjustment<TinnitusStimulusMode> adjustment,
			ToolTipSource toolTipSource,
			Func<IEnumerable<NGIOptionAdjustmentChoice<TinnitusStimulusMode>>, IEnumerable<NGIOptionAdjustmentChoice<TinnitusStimulusMode>>> sortChoices,
			IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null,
			bool isCustomPositionEnabled = true) : base(
			mediator,
			side,
			adjustment,
			toolTipSource,
			sortChoices,
			presetEnvironmentAdjustment,
			false)
		{
			// Assigned before the forced refresh below, since any position check run during it
			// would otherwise read the field's default false and disable Custom.
			_isCustomPositionEnabled = isCustomPositionEnabled;
			RefreshAvailableChoices(forceChoiceRecreation: true);
		}

		protected override bool IsPositionEnabled(TinnitusStimulusMode position)
		{
			if (position == TinnitusStimulusMode.Custom)
			{
				return _isCustomPositionEnabled;
			}
			return base.IsPositionEnabled(position);
		}
	}
}
