/*
 * Exposes the exception group, an untyped ushort code and four uint arguments, plus the raw bytes,
 * for layouts that have no dedicated view.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV1DefaultResponse
    {
        ExceptionGroups ExceptionGroup { get; }
        ushort ExceptionCode { get; }
        uint ExceptionArg1 { get; }
        uint ExceptionArg2 { get; }
        uint ExceptionArg3 { get; }
        uint ExceptionArg4 { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
