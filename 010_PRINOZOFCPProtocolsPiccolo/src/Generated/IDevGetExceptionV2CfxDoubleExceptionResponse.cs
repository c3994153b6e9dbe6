/*
 * Exposes the previous CFX exception code recorded for a double exception, plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV2CfxDoubleExceptionResponse
    {
        EzairoCfxExceptionCodes PreviousExceptionCode { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
