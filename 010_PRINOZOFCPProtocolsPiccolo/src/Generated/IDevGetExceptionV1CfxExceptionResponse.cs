/*
 * Exposes a CFX exception code together with two uint values, Pc and Lr, plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV1CfxExceptionResponse
    {
        EzairoCfxExceptionCodes ExceptionCode { get; }
        uint Pc { get; }
        uint Lr { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
