namespace PRINOZO.Fitting.Services.DataLog.GlobalData
{
    using System;

    /// <summary>
    /// Data log subservice for Eagle Edge Mode activation data.
    /// </summary>
    public interface IEdgeModeActivationDataLogSubService
    {
        /// <summary>
        /// Gets the number of times that Edge Mode was activated manually.
        /// </summary>
        int ManualActivationCount { get; }

        /// <summary>
        /// Gets the number of times that Edge Mode was activated automatically due to high chamber temperature.
        /// </summary>
        int AutomaticActivationCount { get; }

        /// <summary>
        /// Gets the average datalogged time that Edge Mode was active.
        /// </summary>
        TimeSpan AverageActivationTime { get; }
    }
}
