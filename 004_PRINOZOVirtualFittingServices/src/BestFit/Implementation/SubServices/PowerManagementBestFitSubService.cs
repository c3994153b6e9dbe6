/*
 * Sets power-management best-fit defaults. On the Piccolo platform, for a device outside a CROS
 * system, the power-on delay becomes Medium for product type T and Short otherwise. Auto sleep is
 * then set from the preferences' auto on/off default. Both writes use SetPositionEvenIfDisabled
 * and are skipped silently when the feature or the adjustment is null. The preset index is not
 * read, so the same values result for every preset.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PowerManagement;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class PowerManagementBestFitSubService : BestFitSubServiceBase
    {
        /// <summary>
        /// Optional; when null, both writes in ApplyBestFitSingle are skipped.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IPowerManagementFeature _powerManagementFeature;
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        public PowerManagementBestFitSubService(FirmwareConfigurationVersion firmwareConfigurationVersion, IHearingAidConfiguration hearingAidConfiguration)
        {
            _firmwareConfigurationVersion = firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
        }

        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            if (_firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo() && !_hearingAidConfiguration.CrosDeviceType.IsPartOfCrosSystem())
            {
                if (_hearingAidConfiguration.ProductType == ProductType.T)
                {
                    _powerManagementFeature?.PowerOnDelay?.SetPositionEvenIfDisabled(PowerOnDelayLength.Medium);
                }
                else
                {
                    _powerManagementFeature?.PowerOnDelay?.SetPositionEvenIfDisabled(PowerOnDelayLength.Short);
                }
            }
            
            // CROS devices always get false. Otherwise a null preferences object or a null
            // AutoOnOffDefaultValue also gives false, and only an explicit true enables auto
            // sleep.
            var bestFitEnableAutoOnOffValue = (!_hearingAidConfiguration.CrosDeviceType.IsPartOfCrosSystem())
                                                ? preferences?.AutoOnOffDefaultValue ?? false
                                                : false;

            _powerManagementFeature?.IsAutoSleepEnabled?.SetPositionEvenIfDisabled(bestFitEnableAutoOnOffValue);
        }
    }
}
