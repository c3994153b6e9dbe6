using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore.Managers
{
    /// <summary>
    /// Interface ITinnitusSideManager
    /// </summary>
    public interface ITinnitusSideManager
    {
        /// <summary>
        /// Gets a value indicating whether this instance is tinnitus supported.
        /// </summary>
        /// <value><c>true</c> if this instance is tinnitus supported; otherwise, <c>false</c>.</value>
        bool IsTinnitusSupported { get; }

        /// <summary>
        /// Gets a value indicating whether the attached instrument supports audiogram-shaped stimulus
        /// </summary>
        /// <remarks>
        /// Calculating the tinnitus levels requires extra processing.  If we know we're not going to
        /// support audiogram-shaped, we can save time by skipping that step.
        /// </remarks>
        bool SupportsAudiogramShapedStimulus { get; }

        /// <summary>
        /// Gets a value indicating whether tinnitus Custom stimulus is supported.
        /// </summary>
        /// <value>A value indicating whether tinnitus Custom stimulus is supported</value>
        bool IsCustomStimulusSupported { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is custom stimulus wizard running.
        /// </summary>
        /// <value><c>true</c> if this instance is custom stimulus wizard running; otherwise, <c>false</c>.</value>
        bool IsCustomStimulusWizardRunning { get; set; }

        /// <summary>
        /// Gets a value indicating whether [is stimulus paused].
        /// </summary>
        /// <value><c>true</c> if [is stimulus paused]; otherwise, <c>false</c>.</value>
        bool IsStimulusPaused { get; }

        /// <summary>
        /// Gets a value indicating whether tinnitus pausing is supported.
        /// </summary>
        /// <value><c>true</c> if tinnitus pausing is supported; otherwise, <c>false</c>.</value>
        bool TinnitusPausingSupported { get; }

        /// <summary>
        /// Gets the tinnitus band count.
        /// </summary>
        /// <value>The tinnitus band count.</value>
        int TinnitusBandCount { get; }

        /// <summary>
        /// Gets a value indicating whether tinnitus is muted
        /// </summary>
        bool IsTinnitusMicMuted { get; }

        /// <summary>
        /// Gets the attached EnvironmentSystem's side
        /// </summary>
        Side Side { get; }

        /// <summary>
        /// Gets or sets a value indicating whether [should play stimulus during undo].
        /// </summary>
        /// <value><c>true</c> if [should play stimulus during undo]; otherwise, <c>false</c>.</value>
        bool ShouldPlayStimulusDuringUndo { set; get; }

        /// <summary>
        /// Determines whether the specified preset is enabled.
        /// </summary>
        /// <param name="presetIndex">Index of the preset.</param>
        /// <returns><c>true</c> if the specified preset is enabled; otherwise, <c>false</c>.</returns>
        bool IsStimulusEnabled(int presetIndex);

        /// <summary>
        /// Determines whether the specified preset is enabled in any preset.
        /// </summary>
        /// <returns><c>true</c> if the specified preset is enabled in any preset; otherwise, <c>false</c>.</returns>
        bool IsStimulusEnabledInAnyPreset();

        /// <summary>
        /// Sets the tinnitus stimulus paused state.
        /// </summary>
        /// <param name="mute">If set to <c>true</c> [mute].</param>
        Task SetTinnitusStimulusPausedStateAsync(bool mute);

        /// <summary>
        /// Occurs when [tinnitus too loud changed].
        /// </summary>
        event EventHandler<TinnitusTooLoudChangedEventArgs> TinnitusTooLoudChanged;

        /// <summary>
        /// Occurs when [is stimulus paused changed].
        /// </summary>
        event EventHandler IsStimulusPausedChanged;

        /// <summary>
        /// Calculates the tinnitus too loud and fire events if changed.
        /// </summary>
        void CalculateTinnitusTooLoudAndFireEventsIfChanged(int presetIndex);

        /// <summary>
        /// Track ifferently based on side and mode
        /// </summary>
        /// <param name="presetIndex">The preset index.</param>
        void DataTrackDefaultLevelsForSelectedStimulusMode(int presetIndex);

        /// <summary>
        /// Gets the tinnitus band levels for data tracking.
        /// </summary>
        /// <param name="presetIndex">The preset index.</param>
        /// <returns>List&lt;System.Int32&gt;.</returns>
        List<int> GetTinnitusBandLevelsForDataTracking(int presetIndex);
    }
}
