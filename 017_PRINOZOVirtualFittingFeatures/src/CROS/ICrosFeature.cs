using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.CROS
{
	/// <summary>
	/// Definition of the parameters used in the CROS feature.
	/// </summary>
	public interface ICrosFeature : IHasFeaturePresets<ICrosFeaturePreset>, IFeature
	{
		/// <summary>
		/// Kind of CROS device fitted. It is read-only because the hardware decides it.
		/// </summary>
		CrosDeviceType CrosDeviceType { get; }

		/// <summary>
		/// Balance between the CROS side and the aided side in BiCROS use.
		/// </summary>
		IAdjustment<int> BiCrosBalance { get; }
	}
}
