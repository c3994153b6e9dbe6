using System;

namespace PRINOZO.VirtualFitting.Features.PresetLinking
{
    /// <summary>
    /// This interface extends features to support disabling a feature (and optionally both instances of a multi-channel
    /// feature) while the feature is adjusted.
    /// </summary>
    public interface IPresetLinkingSuppression
    {
        /// <summary>
        /// Gets a value indicating whether the preset linking is temporarily suppressed. When this returns <c>true</c> pay particular
        /// attention to edge cases involving: one way linking rules and increased overhead when processing the AdjustmentChanged events
        /// that will occur during validation.
        /// </summary>
        bool IsPresetLinkingSuppressed { get; }

        /// <summary>
        /// Begins the disable preset linking transaction.
        /// </summary>
        /// <param name="alsoIncludeOneWayLinking">if set to <c>true</c> the one way linking rule will be suppressed also.</param>
        /// <param name="suppressOtherSideLinking">if set to <c>true</c> suppressOtherSideLinking will be suppressed.</param>
        /// <returns>Will restore the state when disposed.</returns>
        IDisposable BeginPresetLinkingSuppressionTransaction(bool alsoIncludeOneWayLinking = false, bool suppressOtherSideLinking = true);
    }
}
