/*
 * Reports a ServiceIds value and a QpErrorIds value for a service-level QP error, plus the raw
 * bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevServiceExceptionQpErrorV1Notification
    {
        ServiceIds ServiceId { get; }
        QpErrorIds QpErrorId { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
