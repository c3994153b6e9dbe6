using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit
{
    /// <summary>
    /// Indicates the context for a call to BestFit Process, for use in contextual binaural scenarios
    /// when we need to determine if a result should be saved
    /// in the process preset or another.
    /// </summary>
    public enum BestFitSideContext
    {
        /// <summary>
        /// This is a binaural BestFit, which is part of a full cross-device fit sequence.
        /// Save the value to first BestFit preset bucket.
        /// </summary>
        BinauralFirstSide = 0,

        /// <summary>
        /// This is a binaural BestFit, which is part of a full cross-device fit sequence.
        /// Save the value to second BestFit preset bucket.
        /// </summary>
        BinauralSecondSide = 1,

        /// <summary>
        /// This is not a binaural BestFit; this is a single device fitting scenario.
        /// </summary>
        Monaural = 2
    }


    /// <summary>
    /// Provides an interface to the Zenrovio Best Fit processing framework.
    /// </summary>
    public interface IBestFitService : IVirtualFittingService
    {
        /// <summary>
        /// Applies the Best Fit preset as well as environments applicable to a
        /// single new preset. 
        /// </summary>
        /// <param name="presetIndex">The preset instance to modify.</param>
        /// <param name="target">The target to use when applying Best Fit parameters.</param>
        /// <param name="targetMatchContext">The context for the purpose of this BestFit operation.</param>
        /// <param name="preferences">Inidicates whether to enable a subset of the sub processes that the BestFit service executes.</param>
        /// <param name="binauralSyncKey">Indicates a unique key to include with this specific invocation of this method for the purposes of guiding
        /// binaural pre- and post-process data collection. Supplying a value requires a context where
        /// binaural methods are called before and after the process to retrieve the data.</param>
        void ApplyBestFitAndEnvironmentSingle(int presetIndex, ITarget target, TargetMatchContext targetMatchContext, BestFitPreferences preferences = null, Guid? binauralSyncKey = null);

        /// <summary>
        /// Applies the Best Fit preset as well as environments applicable to all
        /// new presets. 
        /// </summary>
        /// <param name="target">The target to use when applying Best Fit parameters.</param>
        /// <param name="targetMatchContext">The context for the purpose of this BestFit operation.</param>
        /// <param name="preferences">Inidicates whether to enable a subset of the sub processes that the BestFit service executes.</param>
        /// <param name="patientAgeGroup">Indicates the age group of the patient so sub processes 
        /// can make decisions on specific values to use in their operations.</param>
        /// <param name="binauralSyncKey">Indicates a unique key to include with this specific invocation of this method for the purposes of guiding
        /// binaural pre- and post-process data collection. Supplying a value requires a context where
        /// binaural methods are called before and after the process to retrieve the data.</param>
        void ApplyBestFitAndInitializeEnvironmentsToDefaults(ITarget target, TargetMatchContext targetMatchContext, BestFitPreferences preferences = null, PatientAgeGroup? patientAgeGroup = null, Guid? binauralSyncKey = null);

        /// <summary>
        /// Applies the Best Fit preset as well as environments applicable to all
        /// new presets. 
        /// </summary>
        /// <param name="target">The target to use when applying Best Fit parameters.</param>
        /// <param name="targetMatchContext">The context for the purpose of this BestFit operation.</param>
        /// <param name="preferences">Inidicates whether to enable a subset of the sub processes that the BestFit service executes.</param>
        /// <param name="binauralSyncKey">Indicates a unique key to include with this specific invocation of this method for the purposes of guiding
        /// binaural pre- and post-process data collection. Supplying a value requires a context where
        /// binaural methods are called before and after the process to retrieve the data.</param>
        void ApplyBestFitAndEnvironmentsAll(ITarget target, TargetMatchContext targetMatchContext, BestFitPreferences preferences = null, Guid? binauralSyncKey = null);

        /// <summary>
        /// Indicates whether Best Fit can be executed for the current configuration.
        /// </summary>
        /// <param name="presetIndex">The index for the preset instance to process.</param>
        /// <returns>A value indicating whether to execute Best Fit for the current configuration.</returns>
        bool CanExecuteBestFit(int presetIndex);
    }
}
