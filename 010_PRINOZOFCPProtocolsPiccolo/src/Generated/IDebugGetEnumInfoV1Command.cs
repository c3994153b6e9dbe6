/*
 * Declares querying one enum item, addressed by ushort context, parameter and enum item ids,
 * either awaited directly or built as a command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugGetEnumInfoV1Command : IIsSupportedCommand
    {
        Task<IDebugGetEnumInfoV1Response> GetEnumInfoAsync(ushort contextId, ushort parameterId, ushort enumItemId);

        IPiccoloCommand<IDebugGetEnumInfoV1Response> CreateCommand(ushort contextId, ushort parameterId, ushort enumItemId);
    }
}
