using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Environments
{
	public static class EnvironmentsFeatureNormalPresetExtensions
	{
		/// <summary>
		/// The lowest Normal preset that is not among <paramref name="excludedPresetIndexes"/> (the environments service
		/// leaves out the preset whose environment has just changed, so that its settings are copied from another Normal
		/// memory); the star Normal preset when no other Normal preset is left or nothing is excluded.
		/// </summary>
		public static int GetLowestNormalPresetIndex(this IEnvironmentsFeature environmentsFeature, IReadOnlyCollection<int> excludedPresetIndexes)
		{
			var otherNormalPresets = environmentsFeature.FeaturePresets
				.Where(p => p.Environment.Position == EnvironmentName.Normal)
				.Select(p => p.PresetIndex)
				.Where(i => excludedPresetIndexes == null || !excludedPresetIndexes.Contains(i))
				.ToList();
			return otherNormalPresets.Count > 0 ? otherNormalPresets.Min() : environmentsFeature.GetStarNormalPresetIndex();
		}
	}
}
