/*
 * Request-completed notification whose return code uses the same DfuErrors type as RequestAsync.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDfuRequestCompletedV1Notification
    {
        DfuErrors ReturnCode { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
