/*
 * At best fit, sets the CROS mode of each preset to BiCros when that preset's adjustment exists
 * and is enabled; the constructor rejects a null feature.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class CrosBestFitSubService : BestFitSubServiceBase
    {
        private readonly ICrosFeature _crosFeature;
        public CrosBestFitSubService(ICrosFeature crosFeature)
        {
            crosFeature.ThrowIfNull(nameof(crosFeature));
            _crosFeature = crosFeature;
        }
        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            // The property pattern also fails for a null adjustment, so presets without it are
            // skipped.
            if (_crosFeature.FeaturePresets[presetIndex].CrosBiCrosMode is { Enabled: true } biCrosModeIsEnabled)
            {
                biCrosModeIsEnabled.Position = CrosBiCrosMode.BiCros;
            }
        }
    }
}
