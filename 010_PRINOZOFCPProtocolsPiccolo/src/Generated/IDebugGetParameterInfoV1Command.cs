/*
 * Declares querying one parameter, addressed by ushort context and parameter ids, with the result
 * returned either directly or through a built command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugGetParameterInfoV1Command : IIsSupportedCommand
    {
        Task<IDebugGetParameterInfoV1Response> GetParameterInfoAsync(ushort contextId, ushort parameterId);

        IPiccoloCommand<IDebugGetParameterInfoV1Response> CreateCommand(ushort contextId, ushort parameterId);
    }
}
