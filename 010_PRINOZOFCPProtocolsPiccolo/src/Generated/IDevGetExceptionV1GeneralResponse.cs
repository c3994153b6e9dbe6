/*
 * Exposes a single general exception code, plus the raw response bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV1GeneralResponse
    {
        GeneralExceptionCodes ExceptionCode { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
