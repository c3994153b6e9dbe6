using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation
{
    /// <summary>
    /// An automatic gain acclimation sub feature. Useful to differentiate between manual and automatic gain acclimation.
    /// </summary>
    public interface IAutomaticGainAcclimationSubFeature
    {
        /// <summary>
        /// Gets a value indicating whether this feature is enabled.
        /// </summary>
        IAdjustment<bool> IsEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether Automatic Gain Acclimation is paused.
        /// </summary>
        IAdjustment<bool> IsPaused { get; }

        /// <summary>
        /// Gets the starting gain.
        /// </summary>
        IAdjustment<int> StartingLevel { get; }

        /// <summary>
        /// Gets the acclimation duration.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        IAdjustment<AcclimationDuration> Duration { get; }

        /// <summary>
        /// Gets the percent complete.
        /// </summary>
        int PercentComplete { get; }

        /// <summary>
        /// Gets the days remaining.
        /// </summary>
        int DaysRemaining { get; }

        /// <summary>
        /// Gets the current state of gain acclimation.
        /// </summary>
        AutomaticGainAcclimationState State { get; }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        void Reset();

        /// <summary>
        /// Syncs this object with gain acclimation features for the other side.
        /// </summary>
        void SyncWithOtherSide();

        /// <summary>
        /// Determines whether [is step time the same as the other side] [the specified other side automatic acclimation feature].
        /// </summary>
        /// <param name="otherSideAutoAccFeature">The other side automatic acclimation feature.</param>
        /// <returns>If the step timespan is the same as the other side.</returns>
        bool IsStepTimeTheSameAsTheOtherSide(IAutomaticGainAcclimationSubFeature otherSideAutoAccFeature);
    }
}
