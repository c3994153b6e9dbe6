/*
 * Exposes the Cm3 exception code for this exception kind, plus the raw response bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV1Cm3ExceptionResponse
    {
        EzairoCm3ExceptionCodes ExceptionCode { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
