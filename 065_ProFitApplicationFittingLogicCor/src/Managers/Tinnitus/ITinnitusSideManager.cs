using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore.Managers.Tinnitus
{
    /// <summary>
    /// This interface describes all the methods a TinnitusSideManager has to implement
    /// to communicate correctly with the real device.
    /// </summary>
    public interface ITinnitusSideManager
    {
        /// <summary>
        /// True if feature is supported on the back end.
        /// </summary>
        bool IsTinnitusSupported { get; }

        /// <summary>
        /// Indicates the level of support for the Tinnitus.
        /// </summary>
        public SupportLevel TinnitusSupport { get; }

        /// <summary>
        /// This indicates audiogram shaped Tinnitus is supported, set to false to hide the shape selection options  
        /// and prevent loading of data from a preset for tinnitus
        /// </summary>
        bool IsAudiogramShapedStimulusSupported { get; }

        /// <summary>
        /// If this is true, we can allow for custom stimulus mode adjustments through the fitting app
        /// in the tinnitus window.
        /// </summary>
        bool IsCustomStimulusAllowed { get; }

        /// <summary>
        /// When this is in a state other than None, the PA Tinnitus Wizard is available for interaction.
        /// The wizard can have multiple states such as Blocked when the wizard is in progress or open elsewhere
        ///  or Available when the fitting app is not in the wizard but could be. 
        /// </summary>
        TinnitusWizardStatus CustomStimulusWizardStatus { get; set; }

        /// <summary>
        /// Indicates whether the custom stimulus Tinnitus Wizard can be opened in this fitting app.
        /// </summary>
        bool IsCustomStimulusWizardSupported { get;  }
        
        /// <summary>
        /// Listener interface for managing tinnitus play pause indications per side.
        /// Intent to play is not the same as intent to play for Tinnitus.
        /// </summary>
        ITinnitusPlayPauseSideManager TinnitusPlayPauseManager { get; }

        /// <summary>
        /// Represents the number of bands that this aid implementation supports.
        /// if the value is 0, then we do not support a normal bandpassed tinnitus.
        /// </summary>
        int TinnitusBandCount { get; }

        /// <summary>
        /// gets a value indicating whether or not the tinnitus mic is muted.
        /// </summary>
        bool IsTinnitusMicMuted { get; }

        /// <summary>
        /// The ear this manager controls. The play/pause manager and the events belong to this
        /// side.
        /// </summary>
        Side Side { get; }
        
        /// <summary>
        /// Raised when the is Tinnitus too loud state changes in the PRINOZO DB object
        /// </summary>
        event EventHandler<TinnitusTooLoudChangedEventArgs>? TinnitusTooLoudChanged;

        /// <summary>
        /// Indicates whether stimulus is enabled in designated preset.
        /// </summary>
        /// <param name="presetIndex">Designated preset index.</param>
        bool IsStimulusEnabled(int presetIndex);

        /// <summary>
        /// Indicates whether stimulus is enabled in any of the presets.
        /// </summary>
        bool IsStimulusEnabledInAnyPreset();

        /// <summary>
        /// Determines if the aid's scale needs to be reverted to the factory default due to Tinnitus playing at or above the "too loud" highRiskLimit.
        /// If this is the case, request that the aid capture this snapshot for later undo.
        /// </summary>
        void CalculateTinnitusTooLoudAndFireEventsIfChanged(int presetIndex);

        /// <summary>
        /// Records the default levels of the current stimulus mode for the given preset in data
        /// tracking.
        /// </summary>
        void DataTrackDefaultLevelsForSelectedStimulusMode(int presetIndex);

        /// <summary>
        /// This method gets the tinnitus band level as a list of int for the specified preset.
        /// </summary>
        /// <param name="presetIndex">Preset Index</param>
        /// <returns>List of ints</returns>
        List<int> GetTinnitusBandLevelsForDataTracking(int presetIndex);
    }
}
