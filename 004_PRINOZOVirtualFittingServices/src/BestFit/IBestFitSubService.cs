using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit
{
    /// <summary>
    /// Provides an interface for a sub process executed by the Best Fit service.
    /// </summary>
    public interface IBestFitSubService : IVirtualFittingSubService, IVirtualFittingService, ISortableByType
    {
        /// <summary>
        /// Applies the Best Fit process for a single preset.
        /// </summary>
        /// <param name="presetIndex">The preset to process.</param>
        /// <param name="target">The target to use for processing.</param>
        /// <param name="patientAgeGroup">The age group for the patient.</param>
        /// <param name="bestFitSideContext">Provides context regarding whether the current process is
        /// part of a binaural sequence that should save the results into a special preset bucket.</param>
        /// <param name="preferences">Indicates whether to enable a subset of the sub processes that the BestFit service executes.</param>
        void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences);

        /// <summary>
        /// Applies the Best Fit process for all affected presets.
        /// </summary>
        /// <param name="starNormalPresetIndex">The StarNormal preset index.</param>
        /// <param name="affectedPresetIndexes">The preset indexes to process.</param>
        /// <param name="target">The target to use for processing.</param>
        /// <param name="patientAgeGroup">The age group for the patient.</param>
        /// <param name="bestFitSideContext">Provides context regarding whether the current process is
        /// part of a binaural sequence that should save the results into a special preset bucket.</param>
        /// <param name="preferences">Indicates whether to enable a subset of the sub processes that the BestFit service executes.</param>
        void ApplyBestFitAll(int starNormalPresetIndex, IReadOnlyCollection<int> affectedPresetIndexes, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences);
    }
}
