/*
 * Builds the option view models for turning frequency lowering on or off, with the true choice
 * listed before false. Each mediator it creates gets the conflict prompt given at construction and
 * the base factory's cancel function.
 */
using System.Linq;
using System.Collections.Generic;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using System;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FrequencyTranslation
{
	public class FrequencyTranslationEnableOptionAdjustmentViewModelFactory : FilteredOptionAdjustmentViewModelFactory<bool>
	{
		/// <summary>
		/// Array.IndexOf ranks true as 0 and false as 1; the array is public and mutable, so
		/// changing it changes every later sort.
		/// </summary>
		public static bool[] _FrequencyTranslationPositionSortOrder = new bool[] { true, false };

		readonly IPromptForSettingConflict _promptForFrequencyLoweringSettingConflict;

		public FrequencyTranslationEnableOptionAdjustmentViewModelFactory(IPromptForSettingConflict promptForFrequencyLoweringSettingConflict) : base()
		{
			_promptForFrequencyLoweringSettingConflict = promptForFrequencyLoweringSettingConflict;
		}

		protected override IEnumerable<NGIOptionAdjustmentChoice<bool>> SortChoices(IEnumerable<NGIOptionAdjustmentChoice<bool>> choices)
		{
			// OrderBy is stable, so choices with equal positions keep their incoming order.
			return choices.OrderBy(o => Array.IndexOf(_FrequencyTranslationPositionSortOrder, o.Position));
		}

		public override OptionAdjustmentMediator<bool> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<bool>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager)
		{
			return new FrequencyTranslationEnableOptionAdjustmentMediator(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager, _promptForFrequencyLoweringSettingConflict, CancelPositionChangeFunc);
		}
	}
}
