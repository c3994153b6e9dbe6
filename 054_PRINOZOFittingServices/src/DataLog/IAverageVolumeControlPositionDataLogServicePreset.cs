namespace PRINOZO.Fitting.Services.DataLog
{
    using System.Collections.Generic;

    /// <summary>
    /// Stores basic data log statistics for an individual preset.
    /// </summary>
    public interface IAverageVolumeControlPositionDataLogServicePreset : IDataLogServicePreset
    {
        /// <summary>
        /// Gets the average volume control position per environment type.
        /// </summary>
        IDictionary<DataLoggingEnvironmentType, double> AverageVolumeControlPositionPerEnvironmentType { get; }
    }
}
