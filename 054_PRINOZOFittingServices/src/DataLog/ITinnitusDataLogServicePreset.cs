namespace PRINOZO.Fitting.Services.DataLog
{
    /// <summary>
    /// Stores tinnitus data log statistics for an individual preset.
    /// </summary>
    public interface ITinnitusDataLogServicePreset : IDataLogServicePreset
    {
        /// <summary>
        /// Gets the average tinnitus stimulus level.
        /// </summary>
        double AverageTinnitusStimulusLevel { get; }

        /// <summary>
        /// Gets a value indicating whether or not enough tinnitus data points were recorded.
        /// </summary>
        bool HasEnoughTinnitusDataPoints { get; }
    }
}
