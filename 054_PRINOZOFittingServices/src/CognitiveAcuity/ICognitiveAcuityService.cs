namespace PRINOZO.Fitting.Services.CognitiveAcuity
{
    using System;
    using System.Threading.Tasks;
    using Framework;

    /// <summary>
    /// Provides functionality to calculate and return the percent improvement
    /// in audibility, intelligibility, and comfort.
    /// </summary>
    public interface ICognitiveAcuityService : IFittingService
    {
        /// <summary>
        /// Gets the percentage of improvement in audibility since 
        /// the last cognitive acuity check up and since the first
        /// cognitive acuity check up.
        /// </summary>
        /// <returns>The percent improvement in audibility.</returns>
        double GetPercentImprovementInAudibility();

        /// <summary>
        /// Gets the percentage of improvement in intelligibility since 
        /// the last cognitive acuity check up and since the first
        /// cognitive acuity check up.
        /// </summary>
        /// <returns>The percent improvement in intelligibility.</returns>
        double GetPercentImprovementInIntelligibility();

        /// <summary>
        /// Gets the percentage of improvement in comfort since 
        /// the last cognitive acuity check up and since the first
        /// cognitive acuity check up.
        /// </summary>
        /// <returns>The percent improvement in comfort.</returns>
        double GetPercentImprovementInComfort();

        /// <summary>
        /// Gets the percentage of improvement in focus since 
        /// the last cognitive acuity check up and since the first
        /// cognitive acuity check up.
        /// </summary>
        /// <returns>The percent improvement in focus.</returns>
        double GetPercentImprovementInFocus();

        /// <summary>
        /// Gets the percentage of improvement in sociability since 
        /// the last cognitive acuity check up and since the first
        /// cognitive acuity check up.
        /// </summary>
        /// <returns>The percent improvement in sociability.</returns>
        double GetPercentImprovementInSociability();

        /// <summary>
        /// Gets the average daily streaming time since the first cognitive acuity check up.
        /// </summary>
        /// <returns>
        /// The average daily streaming time represented as a TimeSpan.
        /// If this is the first time running cognitive acuity, this will be 0.
        /// </returns>
        TimeSpan GetAverageDailyStreamingTime();

        /// <summary>
        /// Gets the average daily hearing-aid use time since the first cognitive acuity check up.
        /// </summary>
        /// <returns>
        /// The average daily hearing-aid use time represented as a TimeSpan.
        /// If this is the first time running cognitive acuity, this will be 0.
        /// </returns>
        TimeSpan GetAverageHearingAidDailyUseTime();

        /// <summary>
        /// Gets the hearing aid use time since data log was reset.
        /// </summary>
        /// <returns>The hearing-aid use time since data log was reset represented as a TimeSpan.</returns>
        TimeSpan GetHearingAidUseTimeSinceDataLogReset();

        /// <summary>
        /// Asynchronously refreshes the cognitive acuity data.
        /// </summary>
        /// <returns>A task that, upon completion, has refreshed data.</returns>
        Task RefreshDataAsync();
    }
}
