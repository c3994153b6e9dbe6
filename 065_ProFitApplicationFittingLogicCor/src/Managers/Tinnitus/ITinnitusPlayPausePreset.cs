namespace ProFit.Application.FittingLogicCore.Managers.Tinnitus
{
    /// <summary>
    /// Interface to support play/pause in the tinnitus screen
    /// </summary>
    public interface ITinnitusPlayPausePreset
    {
        /// <summary>
        /// Gets the value that returns true whether the side supports specific preset (such as Executed Preset).
        /// </summary>
        bool IsTinnitusPlayPauseAllowed { get; }

        /// <summary>
        /// Gets the value that determines if a tinnitus side is player or paused.
        /// </summary>
        bool IsPlayingIntent { get; }

        /// <summary>
        /// Asynchronously updates the play/pause state of the preset.
        /// </summary>
        Task SetPlayingAsync(bool isPlaying);

        /// <summary>
        /// Gets the index of the preset this play/pause state is coordinating.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Sets a value indicating whether TinnitusView is the current active window.
        /// </summary>
        bool IsTinnitusViewActive { set; }

        /// <summary>
        /// Gets a value indicating whether the preset is the tinnitus environment
        /// but the tinnitus has not yet played during this fitting app launch.  
        /// The default state is paused (intent is false), but for presets without 
        /// a paired hearing aid we should start tinnitus always playing 
        /// (unlike normal behavior, which is dependant on the connectionParam). 
        /// </summary>
        bool IsTinnitusEnvironmentAndTinnitusNotYetPlayed { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to preserve the playing 
        /// state when the user moves away from the tinnitus view.
        /// </summary>
        bool PreservePlayingStateAndIgnoreChanges { get; set; }
    }
}
