namespace PRINOZO.Fitting.Services.DataLog
{
    using Common.Logging;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using VirtualFitting.ComponentFramework.Data;
    using DataLog.GlobalData;

    /// <summary>
    /// Provides a collection of data log statistics taken from the data logging parameters.
    /// </summary>
    public interface IBasicDataLogService : IDataLogService, IHasPresets<IDataLogServicePreset>
    {
        /// <summary>
        /// Gets the average data-log statitics for the basic firmware presets.
        /// </summary>
        IDataLogServicePreset AverageDataLogServicePreset { get; }

        /// <summary>
        /// Gets the data log statistics for the basic firmware presets.
        /// </summary>
        IPresetCollection<IDataLogServicePreset> BasePresets { get; }
        
        /// <summary>
        /// Gets the total number of hours streaming has been active over the time the data log has been
        /// recording.   This service accounts for possible hardware light sensor issues whereby Stream Status never
        /// turns stream active.
        /// </summary>
        TimeSpan TotalAidActiveTime { get; }

        /// <summary>
        /// Gets the total number of hours active since data log was reset.
        /// </summary>
        TimeSpan TimeSinceDataLogWasLastReset { get; }

        /// <summary>
        /// Gets the data log start date.
        /// </summary>
        DateTimeOffset StartDate { get; }

        /// <summary>
        /// Gets the data log end date.
        /// </summary>
        DateTimeOffset EndDate { get; }

        /// <summary>
        /// Gets the number of battery changes that have occurred.
        /// </summary>
        int BatteryChangeCount { get; }

        /// <summary>
        /// Gets the average amount of time per battery completely drained.
        /// </summary>
        TimeSpan TimePerBatteryComplete { get; }

        /// <summary>
        /// Gets the average amount of time per battery recently drained.
        /// </summary>
        TimeSpan TimePerBatteryRecent { get; }

        /// <summary>
        /// Gets the percentage of time spent in each preset..
        /// </summary>
        IDictionary<int,  double> PresetUsagePercentages { get; }

        /// <summary>
        /// Gets the average daily hearing aid use time.
        /// </summary>
        TimeSpan AverageDailyUsage { get; }

        /// <summary>
        /// Gets the max environmental gain adaptation data.
        /// </summary>
        MaxEnvironmentGainAdaptationData MaxEnvironmentGainAdaptationData { get; }

        /// <summary>
        /// Gets a value indicating whether or not the end date is valid.
        /// </summary>
        /// <returns>bool indicating if the end date has been set.</returns>
        bool EndDateIsValid { get; }

        /// <summary>
        /// Gets a value indicating whether or not an appropriate amount of data exists to display.
        /// </summary>
        /// <returns>bool indicating if the data log has sufficient data to display.</returns>
        bool HasSufficientData { get; }

        /// <summary>
        /// Gets a value indicating whether or not the component supports custom-normal derived from speech and machine.
        /// </summary>
        bool SupportsNormalDerivedFromSpeechAndMachine { get; }

        /// <summary>
        /// Gets a value indicating whether or not the component supports custom-normal being speech.
        /// </summary>
        bool SupportsSpeechUsedAsNormal { get; }

        /// <summary>
        /// Gets a value indicating whether or not the component supports custom-normal being speech in noise and noise combined.
        /// </summary>
        bool SupportsSpeechInNoiseAndNoiseCombined { get; }

        /// <summary>
        /// Gets the edge mode activation data log subservice.
        /// </summary>
        IEdgeModeActivationDataLogSubService EdgeModeActivationDataLogSubService { get; }

        /// <summary>
        /// Gets a value indicating whether or not the data log can be cleared.
        /// </summary>
        bool CanClearDataLog { get; }

        /// <summary>
        /// Gets the percentage of time spent in a given preset.
        /// </summary>
        /// <returns>The percentage of time spent in a given preset.</returns>
        int GetPercentageOfTimeInPreset(int? presetIndex);

        /// <summary>
        /// Recalculates statistics using server data.  This will also update the locally stored data.
        /// </summary>
        void RecalculateStatistics();

        /// <summary>
        /// Clears the streaming data log.
        /// </summary>
        /// <returns>A task that asynchronously clears the data log.</returns>
        Task ClearDataLogAsync();

        /// <summary>
        /// Enables the streaming data log.
        /// </summary>
        /// <returns>A task that asynchronously enables the data log.</returns>
        Task EnableDataLogAsync();
    }
}
