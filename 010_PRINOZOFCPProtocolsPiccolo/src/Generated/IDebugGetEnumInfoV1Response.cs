/*
 * Carries an error flag and an LpiErrorCodes value along with the context, group, parameter and
 * enum item indices. The group index is not among the request's arguments.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugGetEnumInfoV1Response
    {
        bool Error { get; }
        LpiErrorCodes ErrorCode { get; }
        ushort ContextIndex { get; }
        ushort GroupIndex { get; }
        ushort ParameterIndex { get; }
        ushort EnumItemIndex { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
