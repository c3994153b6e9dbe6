namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    /// <summary>
    /// This enumeration describes categories of the fitting actions at a higher-level,
    /// such as Best Fit, Target Match, etc.
    /// </summary>
    [Flags]
    public enum SessionAdjustmentCategory
    {
        /// <summary>
        /// Most like always an indication that something is wrong.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Best Fit Category
        /// </summary>
        BestFit = 1 << 0,       // 01
        
        /// <summary>
        /// Target Match Category
        /// </summary>
        TargetMatch = 1 << 1,   // 10

        /// <summary>
        /// Target Match Tinnitus Category
        /// </summary>
        TargetMatchTinnitus = 1 << 2, //100

        /// <summary>
        /// Target Match Streaming Category
        /// </summary>
        TargetMatchStreaming = 1 << 3, // 1000

        /// <summary>
        /// EnvironmentChange Category
        /// </summary>
        EnvironmentChange = 1 << 4,   // 10000

        /// <summary>
        /// Preset Copy Category
        /// </summary>
        PresetCopy = 1 << 5, //100000

        /// <summary>
        /// Preset Move Category
        /// </summary>
        PresetMove = 1 << 6, //1000000

        /// <summary>
        /// Real Ear Measurements Category
        /// </summary>
        RealEarMeasurements = 1 << 7,   // 10000000

        /// <summary>
        /// Tinnitus Stimulus Shape Feature Category
        /// </summary>
        TinnitusStimulusShape = 1 << 8,   // 100000000

        /// <summary>
        /// Gesture Assignment Category
        /// </summary>
        GestureAssignment = 1 << 9, // 1000000000

        // 065: no category, and the categories the session note table names
        None = Undefined,
        HearingAidRelated = 1 << 10,
        ProgramOptions = 1 << 11,
        RestoreAdded = 1 << 12,
        UnintentionalChange = 1 << 13,

        // 052: members the MVC controllers and models name
        Targets = TargetMatch,
        AudioStreaming = TargetMatchStreaming,
        Automatic = 1 << 14,

        // members the application main part (042) uses
        AdjustmentOnly = 32768,
        GuidedGainAdjustment = 65536
    }
}
