using System.Collections.Generic;
using System.Linq;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the main application (042, outside its commands and directors) records: the
    /// adjustments an undo or redo takes back or brings again, and help opened.
    /// </summary>
    public static partial class TrackData
    {
        /// <summary>
        /// The stack's texts are listed newest first and the index is zero-based, so the items up
        /// to the index are the ones undone.
        /// </summary>
        public static void UndoFittingAdjustment(int indexOfItemToUndo, IList<string> undoRedoTextItems)
        {
            TrackUndoRedoAdjustments(DataTrackingConstants.FEATURE__UNDO, indexOfItemToUndo, undoRedoTextItems);
        }

        public static void RedoFittingAdjustment(int indexOfItemToRedo, IList<string> undoRedoTextItems)
        {
            TrackUndoRedoAdjustments(DataTrackingConstants.FEATURE__REDO, indexOfItemToRedo, undoRedoTextItems);
        }

        public static void TrackHelpLaunched()
        {
            Track(DataTrackingConstants.FEATURE__HELP_LAUNCHED_ONLINE);
        }

        private static void TrackUndoRedoAdjustments(string feature, int index, IList<string> undoRedoTextItems)
        {
            Track(feature, undoRedoTextItems.Take(index + 1).Select(text => ("Adjustment", text)).ToArray());
        }
    }
}
