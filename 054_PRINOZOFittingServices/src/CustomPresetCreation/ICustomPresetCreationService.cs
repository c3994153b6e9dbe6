namespace PRINOZO.Fitting.Services.CustomPresetCreation
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Common.ComponentFramework.Data;
    using Framework;
    using VirtualFitting.ComponentFramework.Data;

    /// <summary>
    /// Creates custom presets from existing presets.
    /// </summary>
    public interface ICustomPresetCreationService : IFittingService
    {
        /// <summary>
        /// Gets the custom preset parameter identifier exclusions.
        /// </summary>
        IList<ParameterIdentifier> CustomPresetParameterIdentifierExclusions { get; }

        /// <summary>
        /// Asynchronously creates a custom preset parameter values from source preset values and source monitor values where available.
        /// </summary>
        /// <param name="sourcePresetIndex">The source preset index.</param>
        /// <param name="overwriteWithMonitorValues">True indicates to "persist the feature adjustments made via mobile and cloud into the newly created custom preset.", otherwise false/> this includes overwriting feature parameters such as AIVC that are sometimes mapped as presets.</param>
        /// <param name="overwriteWithCurrentVolumeIndices">True indicates to use the current parameters in Hi Pro as opposed to MELVEREX-rendered values.  False indicates that global-volume control parameters should adjust the new custom preset too, otherwise false.  This is because visiting an Advanced settings screen for a feature that is rendered as a hardware preset isn't very specific in only confirming changes for that particular hardware preset.</param>
        /// <returns>The custom preset.</returns>
        Task<DigitalInstrumentValues> CreateCustomPresetFromExistingPresetAsync(int sourcePresetIndex, bool overwriteWithMonitorValues, bool overwriteWithCurrentVolumeIndices = true);

        /// <summary>
        /// Creates a custom preset with an environmental offset.
        /// </summary>
        /// <param name="parentPresetIndex">Index of the parent preset.</param>
        /// <param name="environmentName">The environment offset.</param>
        /// <returns>A task that upon completion has created a custom preset.</returns>
        Task<DigitalInstrumentValues> CreateCustomPresetWithEnvironmentalOffsetsAsync(int parentPresetIndex, EnvironmentName environmentName);
    }
}
