using System;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation
{
    /// <summary>
    /// Event arguments for progress in Feedback Cancellation Initialization
    /// </summary>
    public class FeedbackCancellationProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly field, fixed when the event arguments are created.
        /// </summary>
        public readonly FBCInitProgressID FBCInitProgressID;

        /// <summary>
        /// The id is stored as given, with no checks.
        /// </summary>
        public FeedbackCancellationProgressEventArgs(FBCInitProgressID id) { FBCInitProgressID = id; }
    }
}
