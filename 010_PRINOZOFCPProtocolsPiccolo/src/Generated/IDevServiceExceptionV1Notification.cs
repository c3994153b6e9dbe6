/*
 * Reports a ServiceIds value with a QP exception type and a ushort exception code, plus the raw
 * notification bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevServiceExceptionV1Notification
    {
        ServiceIds ServiceId { get; }
        EzairoCm3QpExceptionTypes QpExceptionType { get; }
        ushort QpExceptionCode { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
