/*
 * Exposes an error flag and code, the context and group indices, a flags byte, and the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugGetGroupInfoV1Response
    {
        bool Error { get; }
        LpiErrorCodes ErrorCode { get; }
        ushort ContextIndex { get; }
        ushort GroupIndex { get; }
        byte Flags { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
