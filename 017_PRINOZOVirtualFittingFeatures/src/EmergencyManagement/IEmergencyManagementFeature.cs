using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.EmergencyManagement
{
	/// <summary>
	/// Definition of the parameters used in the Emergency Management feature.
	/// </summary>
	public interface IEmergencyManagementFeature : IFeature
	{
		/// <summary>
		/// Fall detection and manual emergency alerts are switched on separately.
		/// </summary>
		IAdjustment<bool> IsFallDetectionEnabled { get; }

		IAdjustment<bool> IsManualEmergencyManagementEnabled { get; }

		IAdjustment<FallDetectionSensitivity> FallDetectionSensitivity { get; }

		/// <summary>
		/// Integer timeout for cancelling an emergency message; the unit is not given here.
		/// </summary>
		IAdjustment<int> EmergencyMessageCancellationTimeout { get; }

		IAdjustment<int> PatientProfile { get; }
	}
}
