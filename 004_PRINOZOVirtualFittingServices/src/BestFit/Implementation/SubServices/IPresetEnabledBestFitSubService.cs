using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    /// <summary>
    /// Provides an interface for preset-enabled BestFit sub processes; these sub processes
    /// check to ensure a preset is not disabled before attempting to execute BestFit for that preset.
    /// </summary>
    public interface IPresetEnabledBestFitSubService
    {
        /// <summary>
        /// Applys the Best Fit process for a single preset.
        /// </summary>
        /// <param name="presetIndex">The preset to process.</param>
        /// <param name="target">The target to use for processing.</param>
        /// <param name="patientAgeGroup">The age group for the patient.</param>
        /// <param name="bestFitSideContext">Provides context regarding whether the current process is
        /// part of a binaural sequence that should save the results into a special preset bucket.</param>
        /// <param name="preferences">Inidicates whether to enable a subset of the sub processes that the BestFit service executes.</param>
        void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences);
    }
}
