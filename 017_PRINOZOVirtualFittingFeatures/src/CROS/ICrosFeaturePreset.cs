using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.CROS
{
	/// <summary>
	/// Definition of the parameters used in the CROS preset feature.
	/// </summary>
	public interface ICrosFeaturePreset : IFeaturePreset, IHasPresetIndex
	{
		/// <summary>
		/// Per-memory choice between CROS and BiCROS operation.
		/// </summary>
		IAdjustment<CrosBiCrosMode> CrosBiCrosMode { get; }
	}
}
