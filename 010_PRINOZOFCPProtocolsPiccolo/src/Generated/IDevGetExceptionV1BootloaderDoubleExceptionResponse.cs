/*
 * Exposes the previous general exception code of a bootloader double exception, plus the raw
 * bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV1BootloaderDoubleExceptionResponse
    {
        GeneralExceptionCodes PreviousExceptionCode { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
