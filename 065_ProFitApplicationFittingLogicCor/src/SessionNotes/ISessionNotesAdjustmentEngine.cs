using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    /// <summary>
    /// This interface is for informs descendends the data and behaviors
    /// required to create adjustments in Session Notes.
    /// </summary>
    public interface ISessionNotesAdjustmentEngine
    {
        /// <summary>
        /// Gets the Activated State of the Session Notes Engine.
        /// </summary>
        public bool IsActivated { get; }

        /// <summary>
        /// Gets or Sets the Session Notes for the current fitting
        /// based on the progrssion of use in the static instance.
        /// </summary>
        public SessionNotesModel SessionNotes { get; set; }

        /// <summary>
        /// Event will fire once the updates have been processed
        /// by the engine after the activate call has returned
        /// to the transaction of the application.
        /// </summary>
        event EventHandler UpdatesProcessed;

        /// <summary>
        /// Initializes the Session Notes Engine for first
        /// use in the application session.
        /// </summary>
        public void Initialize();

        /// <summary>
        /// Activates the Session Notes Engine.
        /// </summary>
        public void Activate();

        /// <summary>
        /// Binds this instance to fitting instrument.
        /// </summary>
        public void BindToInstrument(IFittingInstrument fittingInstrument);

        /// <summary>
        /// Asks the engine to record any updated Session Notes
        /// when the 'update transaction' is completed.  The
        /// Session Notes are updated with the Update and a manually
        /// constructed SessionNotesAdjustmentContext.  This is appropriate for
        /// use cases where we have to have some complicated logic
        /// to determine both sction notes adjustment to update and how.
        /// Ex. Restoring from a Fitting, Shifting (we have to note every adjustment on both sides), etc.
        /// </summary>
        void BeginSessionAdjustment();

        /// <summary>
        /// Asks the engine to record this adjustment as a new session notes adjustment.
        /// </summary>
        public void ProcessSessionAdjustment(ISessionNotesAdjustmentContext newAdjustmentContext);

        /// <summary>
        /// Asks the engine to record any updated Session Notes
        /// when the 'update transaction' is completed.  The
        /// Session Notes are updated with the Update and a manually
        /// constructed SessionNotesAdjustmentContext.  This is appropriate for
        /// use cases where we have to have some complicated logic
        /// to determine both sction notes adjustment to update and how.
        /// Ex. Restoring from a Fitting, Shifting (we have to note every adjustment on both sides), etc.
        /// </summary>
        void EndSessionAdjustment(ISessionNotesAdjustmentContext? context = null);

        /// <summary>
        /// Method if a new patient is creation, and the session notes needs to be reset.
        /// </summary>
        /// <remarks>This overides the session notes, so will void the session notes.</remarks>
        void Reset();

        /// <summary>
        /// This method allow the Session Notes Engine to reset itself if certain outside adjustments are made.
        /// Ex. Resetting DNR in the Speech in Noise Window.
        /// </summary>
        /// <param name="resetCategory">The Category mask for resetting</param>
        /// <param name="side">The Side of the reset</param>
        /// <param name="presetIndex">The preset being used to reset, otherwise null</param>
        /// <param name="subType">Used to distinguish subtypes for a single preset, such as differentiating Wind USM vs. Tinnitus DNR masks.</param>
        void ResetSessionAdjustmentsByCategory(
            SessionAdjustmentCategory resetCategory,
            FittingSide side,
            int? presetIndex = null,
            int? subType = null,
            Guid? undoSyncId = null,
            bool updateSessionNotes = true);
    }
}
