/*
 * Mutable diagnostic map whose values are object, so readers must cast them.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation;

public interface IFBCDiagnosticData
{
    Dictionary<FeedbackCancellationDiagnosticType, object> Data { get; }
}
