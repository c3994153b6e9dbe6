/*
 * Exposes a QP exception type and a ushort exception code, plus the raw response bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV1QpExceptionResponse
    {
        EzairoCm3QpExceptionTypes QpExceptionType { get; }
        ushort QpExceptionCode { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
