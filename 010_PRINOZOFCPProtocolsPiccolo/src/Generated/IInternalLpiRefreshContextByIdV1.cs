/*
 * Declares a command addressed by a context id and an all flag, whose reply reports an Error flag
 * and an LpiErrorCodes value alongside its raw bytes. CreateCommand builds the same request as an
 * IPiccoloCommand typed to that reply.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface
        IInternalLpiRefreshContextByIdV1Command : IIsSupportedCommand
    {
        Task<IInternalLpiRefreshContextByIdV1Response> RefreshContextByIdAsync(
            UInt16 contextId,
            bool all);
        IPiccoloCommand<IInternalLpiRefreshContextByIdV1Response> CreateCommand(
            UInt16 contextId,
            bool all);
    }

    public interface
        IInternalLpiRefreshContextByIdV1Response
    {
        bool Error { get; }
        LpiErrorCodes ErrorCode { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
