using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.Managers.Tinnitus
{
    /// <summary>
    /// This interface describes all the methods a TinnitusPlayPauseManager has to implement
    /// to communicate correctly with the real device.
    /// </summary>
    public interface ITinnitusPlayPauseSideManager
    {
        /// <summary>
        /// True when Play/Pause is allowed, which is when Tinnitus is NOT on a paired side
        /// </summary>
        bool IsPlayPauseAllowed { get; }

        /// <summary>
        /// Gets a value indicating whether any preset has Tinnitus on while the VHA completes other fittings applications.
        /// </summary>
        bool IsPlayPauseSimulated { get; }
        
        /// <summary>
        /// True when SetPlaying has been called with true AND either Tinnitus is not on a paired side or IgnoreBinauralChecksAndSupressPairedNotifications has been set to true.
        /// </summary>
        bool IsPlayingIntent { get; }

        /// <summary>
        /// Gets the presets at which the tinnitus stimulus is in play pause intent mode set to pause.
        /// </summary>
        IEnumerable<int> PresetsWithPausedStimulusIntent { get; }

        /// <summary>
        /// Indicates whether this side has any presets that use the tinnitus environment and have not ever played the stimulus in this
        /// launching of the tinnitus screen.  
        /// </summary>
        IEnumerable<int> PresetsWithTinnitusEnvironmentNotYetPlayed { get; }

        /// <summary>
        /// Event fired when any preset's play/pause state changes (as long as Tinnitus is not on a paired side)
        /// </summary>
        event EventHandler<SingleSideValueChangedEventArgs<bool>>? TinnitusPlayingIntentChanged;

        /// <summary>
        /// True when SetPlaying has been called with true and the stimulus is playing.
        /// </summary>
        bool IsPlaying { get; }

        /// <summary>
        /// Event fired when the isplaying state changes.
        /// </summary>
        event EventHandler<SingleSideValueChangedEventArgs<bool>>? TinnitusPlayingChanged;

        /// <summary>
        /// Indicates whether change playing state call is processing.
        /// </summary>
        bool IsProcessingTinnitusPlayPauseChange { get; }

        /// <summary>
        /// Event fired when a requested playing state change is complete.
        /// </summary>
        event EventHandler? ProcessingTinnitusPlayPauseChangeComplete;

        /// <summary>
        /// Being set in the TinnitusViewModel in the contructor and ondispose, is used in the intent setter
        /// </summary>
        bool IsTinnitusViewActive { set; }

        /// <summary>
        /// Asynchronously sets the tinnitus playing state
        /// </summary>
        Task SetPlayingAsync(bool playing);

        /// <summary>
        /// Initiates a Tinnitus Pause across all presets.
        /// Does not change the intent.
        /// </summary>
        /// <param name="preserveIntent"> if fired from the tinnitus window and false, vha intent is used as storage and restored at the end of global pause
        ///                               otherwise locally store intent state and restore state at the end of pause call.
        /// </param>
        Task StartGlobalTinnitusPauseAsync(bool preserveIntent = false);

        /// <summary>
        /// Restores the Tinnitus ONLY for those presets that had TinnitusIntentPlayLevel set
        /// to true.
        /// </summary>
        Task EndGlobalTinnitusPauseAsync();

        /// <summary>
        /// Initiates a Tinnitus Pause across all presets and restores Tinnitus only for those presets that had TinnitusIntentPlayLevel 
        /// set to true at the time as the paused state change.
        /// </summary>
        Task<AsyncDisposableTransaction> GetTinnitusPauseTransactionAsync(bool preserveValues = false);
    }
}
