/*
 * Turns on data logging at best fit, except on Piccolo firmware platforms, where the setting is
 * left as it is.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.DataLog;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class DataLogBestFitSubService : BestFitSubServiceBase
    {
        private readonly IDataLogFeature _dataLogFeature;
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        /// <summary>
        /// Both arguments are required; ThrowIfNull runs before any field is assigned.
        /// </summary>
        public DataLogBestFitSubService(IDataLogFeature dataLogFeature, FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            dataLogFeature.ThrowIfNull(nameof(dataLogFeature));
            _dataLogFeature = dataLogFeature;
            _firmwareConfigurationVersion = firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
        }
        /// <summary>
        /// presetIndex is not used, because the logging flag belongs to the feature, so every
        /// preset pass writes the same value.
        /// </summary>
        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            if(_firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                return;
            }

            // The empty property pattern is only a null check; unlike the other sub-services, this
            // one does not check Enabled before writing.
            if (_dataLogFeature.IsDataLoggingEnabled is { } isEnabled)
            {
                isEnabled.Position = true;
            }
        }
    }
}
