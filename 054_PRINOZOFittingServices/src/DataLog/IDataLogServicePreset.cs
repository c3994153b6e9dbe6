namespace PRINOZO.Fitting.Services.DataLog
{
    using System.Collections.Generic;
    using Common.ComponentFramework;
    using VirtualFitting.ComponentFramework.Data;

    /// <summary>
    /// Stores basic data log statistics for an individual preset.
    /// </summary>
    public interface IDataLogServicePreset : IHasPresetIndex, ISerializable
    {
        /// <summary>
        /// Gets the average volume control position.
        /// Because of the specialized nature o the average volume control position parameter, this volume control position could also represent a normalized volume control position.
        /// </summary>
        int AverageVolumeControlPosition { get; }

        /// <summary>
        /// Gets a value indicating whether or not any volume control positions were recorded.
        /// </summary>
        bool IsVolumeControlPositionValid { get; }

        /// <summary>
        /// Gets the average input level.
        /// </summary>
        double AverageInputLevel { get; }

        /// <summary>
        /// Gets the percentage of time spent in each firmware input level.
        /// </summary>
        IDictionary<FirmwareInputLevel, double> UsagePercentagePerFirmwareInputLevel { get; }
        
        /// <summary>
        /// Gets the percentage of time the hearing aid spend in an omni-directional setting.
        /// </summary>
        double OmniDirectionalPercentage { get; }

        /// <summary>
        /// Gets the percentage of time the hearing aid spent in a directional setting.
        /// </summary>
        double DirectionalPercentage { get; }

        /// <summary>
        /// Gets the noise management gain reduction per-channel parameter.
        /// </summary>
        IReadOnlyList<double> NoiseManagementGainReductionPerChannel { get; }

        /// <summary>
        /// Gets the noise-only gain reduction per-channel parameter.
        /// </summary>
        IReadOnlyList<double> NoiseOnlyGainReductionPerChannel { get; }

        /// <summary>
        /// Gets the wind noise gain reduction per-channel parameter.
        /// </summary>
        IReadOnlyList<double> WindNoiseGainReductionPerChannel { get; }

        /// <summary>
        /// Gets the machine noise gain reduction per-channel parameter.
        /// </summary>
        IReadOnlyList<double> MachineNoiseGainReductionPerChannel { get; }

        /// <summary>
        /// Gets the quiet gain reduction per-channel parameter.
        /// </summary>
        IReadOnlyList<double> QuietGainReductionPerChannel { get; }

        /// <summary>
        /// Gets the percentage of time spent in each environment type.
        /// </summary>
        IDictionary<DataLoggingEnvironmentType, double> UsagePercentagePerEnvironmentType { get; }
    }
}
