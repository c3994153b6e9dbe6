using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Environments
{
	/// <summary>
	/// Definition of the parameters used in the Environments preset feature.
	/// </summary>
	public interface IEnvironmentsFeaturePreset : IFeaturePreset, IHasPresetIndex
	{
		/// <summary>
		/// Acoustic environment assigned to this memory.
		/// </summary>
		IAdjustment<EnvironmentName> Environment { get; }
	}
}
