using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.Environments
{
    /// <summary>
    /// Provides an interface to the environments processing framework.
    /// </summary>
    public interface IEnvironmentsService : IVirtualFittingService
    {
        /// <summary>
        /// Triggered when environment positions are changed that may affect mute status.
        /// </summary>
        event EventHandler RefreshMuteStatus;

        /// <summary>
        /// Initializes the environment infrastructure
        /// </summary>
        /// <param name="patientAgeGroup">Age group of the patient (optional; this impacts default offset behavior).</param>
        /// <param name="skipEnvironmentSync">Skips the Environment Sync process which is only used for Professional Environments. Only used during upgrade flow</param>
        void InitializeEnvironmentsToDefaults(PatientAgeGroup? patientAgeGroup = null, bool skipEnvironmentSync = false);

        /// <summary>
        /// Represents a function that forces an environment level change against a given preset.
        /// </summary>
        /// <param name="presetIndex">The instance to modify.</param>
        /// <param name="environmentName">Environment index, corresponding to the active environment's value.</param>
        /// <param name="useStarNormalPresetAsSource">Indicates whether to use the StarNormal preset value as the base offset reference (instead of the target preset's own environment values)</param>
        /// <param name="useTargetMatchOffsetsOnly">Indicates whether to only use target match offset logic (excluding MECO attack time offset)</param>
        void ForceEnvironmentAndApplyOffsets(int presetIndex, EnvironmentName environmentName, bool useStarNormalPresetAsSource = true, bool useTargetMatchOffsetsOnly = false);
    }
}
