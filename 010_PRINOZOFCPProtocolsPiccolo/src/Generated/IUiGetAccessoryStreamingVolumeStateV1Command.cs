/*
 * Declares a read of the accessory streaming volume state with no parameters. Both the awaitable
 * call and the built command return an IUiGetAccessoryStreamingVolumeStateV1Response.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IUiGetAccessoryStreamingVolumeStateV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task<IUiGetAccessoryStreamingVolumeStateV1Response> GetAccessoryStreamingVolumeStateAsync();

        IPiccoloCommand<IUiGetAccessoryStreamingVolumeStateV1Response> CreateCommand();
    }
}
