/*
 * Stores diagnostic values keyed by feedback-cancellation diagnostic type, in a dictionary created
 * along with the object.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    public class FBCDiagnosticData : IFBCDiagnosticData
    {
        public Dictionary<FeedbackCancellationDiagnosticType, object> Data { get; } = new Dictionary<FeedbackCancellationDiagnosticType, object>();

    }
}
