using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    /// <summary>
    /// Describes one adjustment for session notes and undo. Id identifies this context.
    /// UndoSynchronizationId groups adjustments that are noted together.
    /// </summary>
    public interface ISessionNotesAdjustmentContext
    {
        /// <summary>
        /// Gets an indentifier that is uique to this context. 
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Adjustments using the same undoSyncId get noted when the first noting 
        /// transaction completes whose ResetByCategory flag matches the adjustment's SessionAdjustmentCategory.
        /// Why we need this feature is explained in the indiividual clients.
        /// </summary>
        public Guid UndoSynchronizationId { get; }

        /// <summary>
        /// Gets or sets the Fitting Side of this adjustment.
        /// </summary>
        public FittingSide Side { get; set; }

        /// <summary>
        /// Get the Session Notes Adjustment Details object.
        /// This object contains methods for getting local
        /// strings of the feature and its adjustment
        /// </summary>
        public ISessionNotesAdjustmentDetails Details { get; }


        /// <summary>
        /// Get the adjustment hash codes used by the Session Notes.
        /// This will be a string in the session notes, but will also
        /// be necessary if the session notes have to be recreated from
        /// a previously taken undo step.
        /// </summary>
        Pair<List<int>> AdjustmentHashCodes { get; }

        /// <summary>
        /// Gets the undo text of this transaction. This will
        /// be optional to set, but used for any Undo Transactions.
        /// </summary>
        string? UndoText { get; }


        /// <summary>
        /// Creates a clone of this session notes adjustment context.
        /// </summary>
        /// <returns>The Clone.</returns>
        SessionNotesAdjustmentContext Clone(Side side);
    }
}
