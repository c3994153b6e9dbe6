/*
 * Asks the user about conflicts between adjustment classes and about frequency lowering. It also
 * answers whether conflicting settings, frequency lowering or spatial adaptation are enabled for a
 * side or memory. IsConflictingSettingEnabled hands back the conflicting types through its out
 * list.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingViews.CommonViewModels;

namespace ProFit.Application.FittingViews
{
	public interface IPromptForSettingConflict
	{
		bool PromptUserToChangeConflictingSettings(IEnumerable<AdjustmentClassType> conflictingAdjustmentTypes);
		bool PromptUserToChangeFrequencyLowering(AdjustmentClassType changingAdjustmentType);
		/// <summary>
		/// Is the setting known to conflict with a given workspace?
		/// </summary>
		bool IsConflictingSettingEnabled(Side singleSide, out IList<AdjustmentClassType> conflictingAdjustmentTypes);
		bool IsFrequencyLoweringEnabled(int memoryIndex);
		bool IsSpatialAdaptationAvailable();
		bool IsSpatialAdaptationEnabled(int memoryIndex);
	}
}
