/*
 * Declares querying one group, addressed by ushort context and group ids, with the result returned
 * directly or through a built command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugGetGroupInfoV1Command : IIsSupportedCommand
    {
        Task<IDebugGetGroupInfoV1Response> GetGroupInfoAsync(ushort contextId, ushort groupId);

        IPiccoloCommand<IDebugGetGroupInfoV1Response> CreateCommand(ushort contextId, ushort groupId);
    }
}
