using System;
using System.Linq;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Environments
{
	public static class EnvironmentsFeatureExtensions
	{
		/// <summary>
		/// The "star" Normal memory: the lowest preset whose environment is Normal, the source of
		/// the other memories' offsets. The environment rules keep at least one Normal memory.
		/// </summary>
		public static int GetStarNormalPresetIndex(this IEnvironmentsFeature environmentsFeature)
		{
			var normalPresets = environmentsFeature.FeaturePresets
				.Where(p => p.Environment.Position == EnvironmentName.Normal)
				.Select(p => p.PresetIndex)
				.ToList();
			if (normalPresets.Count == 0)
			{
				throw new InvalidOperationException("Must have at least one Normal memory");
			}
			return normalPresets.Min();
		}
	}
}
