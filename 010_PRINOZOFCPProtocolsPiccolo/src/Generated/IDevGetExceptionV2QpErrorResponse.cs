/*
 * Exposes a uint Filename value and a QpErrorIds value, plus the raw response bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV2QpErrorResponse
    {
        uint Filename { get; }
        QpErrorIds QpErrorId { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
