/*
 * Exposes a uint Filename value and a ushort line from an assertion report, plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV2QpAssertionResponse
    {
        uint Filename { get; }
        ushort QpExceptionLine { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
