/*
 * Declares a read of compressed parameters for a list of context requests, returning raw bytes
 * either awaited directly or built as a command object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiGetCompressedParametersV1Command : IIsSupportedCommand
    {
        Task<byte[]> GetCompressedParametersAsync(IList<ProtocolContextRequest> contexts);

        IPiccoloCommand<byte[]> CreateCommand(IList<ProtocolContextRequest> contexts);
    }
}
