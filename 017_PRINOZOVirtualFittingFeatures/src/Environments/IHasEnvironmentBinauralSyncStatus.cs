/*
 * Marks a preset whose environment binaural sync can be checked for progress or forced to skip.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Environments
{
	public interface IHasEnvironmentBinauralSyncStatus : IFeaturePreset, IHasPresetIndex
	{
		bool IsBinauralSyncInProgress { get; }

		bool ForceSkipSynchronization { get; set; }
	}
}
