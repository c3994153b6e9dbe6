using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.EmergencyManagement;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    /// <summary>
    /// Copies fall detection, manual emergency, cancellation timeout and patient profile settings.
    /// </summary>
    public class EmergencyManagementSwapFitSubService : SwapFitFeatureSubServiceBase
    {
        [NeedsDependency]
        private readonly IEmergencyManagementFeature _emergencyManagementFeature;

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IEmergencyManagementFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            // Fall Detection Sensitivity needs to be swapped before Fall Detection Enabled if it is enabled,
            // because changing the feature's enabled state may cause the Fall Detection Sensitivity
            // value to be reset.  However, it must be swapped afterwards if it is disabled, because
            // sometimes the sensitivity value will be different when the feature is enabled but the
            // sensitivity adjustment is disabled.  See LCP 67692 for more details.
            if (_emergencyManagementFeature.FallDetectionSensitivity?.Enabled ?? false)
            {
                _emergencyManagementFeature.FallDetectionSensitivity.SwapFromAdjustment(sourceFeature.FallDetectionSensitivity);
                _emergencyManagementFeature.IsFallDetectionEnabled.SwapFromAdjustment(sourceFeature.IsFallDetectionEnabled);
            }
            else
            {
                _emergencyManagementFeature.IsFallDetectionEnabled.SwapFromAdjustment(sourceFeature.IsFallDetectionEnabled);
                _emergencyManagementFeature.FallDetectionSensitivity.SwapFromAdjustment(sourceFeature.FallDetectionSensitivity);
            }

            _emergencyManagementFeature.IsManualEmergencyManagementEnabled.SwapFromAdjustment(sourceFeature.IsManualEmergencyManagementEnabled);

            _emergencyManagementFeature.EmergencyMessageCancellationTimeout.SwapFromAdjustment(sourceFeature.EmergencyMessageCancellationTimeout);

            _emergencyManagementFeature.PatientProfile.SwapFromAdjustment(sourceFeature.PatientProfile);
        }
    }
}
