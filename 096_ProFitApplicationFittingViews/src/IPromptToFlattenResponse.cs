/*
 * Prompts to flatten the response for tinnitus or volume control, given a side and each side's
 * affected preset indexes.
 */
using System.Collections.Generic;

using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews
{
	public interface IPromptToFlattenResponse
	{
		bool PromptUserToFlattenResponseForTinnitus(FittingSide side, Pair<IEnumerable<int>> affectedPresets);
		bool PromptUserToFlattenResponseForVolumeControl(FittingSide side, Pair<IEnumerable<int>> affectedPresets);
	}
}
