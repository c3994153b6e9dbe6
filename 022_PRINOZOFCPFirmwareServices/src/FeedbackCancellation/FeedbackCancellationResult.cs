using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation
{
    /// <summary>
    /// This class is used to hold the result and status of the Feedback Cancellation operation. When
    /// an exception has occurred, Successful is false and ExceptionDuringCancellationAttempt has the exception.
    /// The operation can be successful, unsuccessful (but no exceptions) or cancelled. In that case Cancelled is true
    /// while Successful is false.
    /// </summary>
    public class FeedbackCancellationResult
    {
        /// <summary>
        /// Successful and Cancelled are independent flags; a cancelled run has Cancelled true and
        /// Successful false.
        /// </summary>
        public bool Successful;
        public bool Cancelled;
        public IFBCDiagnosticData FBCDiagnosticData;
        /// <summary>
        /// Set when an exception ends the attempt, in which case Successful is false.
        /// </summary>
        public Exception ExceptionDuringCancellationAttempt;
        public Side Side;
    }
}
