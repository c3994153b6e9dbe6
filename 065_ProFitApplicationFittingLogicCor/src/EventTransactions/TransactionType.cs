using System;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    /// <summary>
    ///     Encapsulates the content of information that a TransactionCompleteEventArgs could contain.
    /// </summary>
    [Flags]
    public enum TransactionType
    {
        /// <summary>
        /// No transaction content.
        /// </summary>
        None = 0,

        /// <summary>
        ///     if you have this complete eventargs will include a hint to indicate that
        ///     you should not to IFittingDataChanged stuff.
        /// </summary>
        FittingDataChangedSupression = 1 << 0,

        /// <summary>
        ///     if you have this complete eventargs will include a hint to indicate that
        ///     you should suppress PRINOZO events via IsSupressed
        /// </summary>
        Dormerex2EventSupression = 1 << 1,

        /// <summary>
        ///     this indicates this event will have undo data in it.
        /// </summary>
        Undo = 1 << 2,

        /// <summary>
        ///     this indicates this event will have session notes in it.
        /// </summary>
        SessionNotes = 1 << 3,

        /// <summary>
        ///      Signifies that all event types are supported and available.
        /// </summary>
        All = FittingDataChangedSupression | Dormerex2EventSupression | Undo | SessionNotes,

        /// <summary>
        /// Signifies that only event supression transaction types are allowed/supported
        /// </summary>
        EventSupressionOnly = FittingDataChangedSupression | Dormerex2EventSupression,

        /// <summary>
        /// Signifies that only undo and session notes transaction types are allowed/supported
        /// </summary>
        UndoAndSessionNotesOnly = Undo | SessionNotes,

        /// <summary>
        /// Signifies that all transaction types except Dormerex2EventSupression are allowed/supported
        /// </summary>
        AllExceptDormerex2EventSupression = FittingDataChangedSupression | Undo | SessionNotes,

        /// <summary>
        /// Every flag except SessionNotes, giving 1|2|4 = 7. All is 15, so this is All with bit 8
        /// cleared. Callers combine and test these values as bit masks, so a new member must use an
        /// unused power of two.
        /// </summary>
        AllExceptSessionNotes = FittingDataChangedSupression | Dormerex2EventSupression | Undo,

        // 052: members the MVC controllers and models name (whole transactions: undo, session notes and both suppressions)
        ResetToDefaults = All,
        PresetMoveCopy = All,
        EditEvent = All,

        // 042 Commands/Directors: clearing real-ear data is a whole transaction; the real-ear wizard runs for minutes
        // while its curves follow the measurements, so it suppresses no events and only records undo and its note
        ClearAutoRealEar = All,
        AutoLooping = UndoAndSessionNotesOnly,

        // 096 (fitting views): the transactions the view models open, whole like 052's
        AdjustmentSequenceBinaural = All,
        Binaural = All,
        BinauralAdjustment = All,
        BinauralChanging = All,
        ChangeExperienceSettings = All,
        CopyMovePreset = All,
        EnvironmentAdjustment = All,
        Explicit = All,
        Fitting = All,
        InitialConfigurationLegacyMoves = All,
        MemoryLinking = All,
        Program = All,
        ResetDataLog = All,

        // 042 fitting formula toolbar: the formula change (and its best fit) is a whole transaction
        FittingFormulaChange = All,
        // 096 HearingAidTest: the test mode's transaction is a whole transaction
        UserDefined = All,
        // 096 SelfCheck: the session note of a self check is a whole transaction
        SessionNoteAdjusted = All,
        // 096 FeedbackCanceller: the instrument configuration is a whole transaction like 096's others
        InstrumentConfigurationEvent = All,

        // 096 Tinnitus: the memory copy and the trackable stimulus actions are whole transactions, like the other views'
        ChangeFeaturePresetValue = All,
        TrackableAction = All,
    }
}
