/*
 * Declares reading the device status response, either awaited directly or through a command built
 * with no arguments.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetStatusV1Command : IIsSupportedCommand
    {
        Task<IDevGetStatusV1Response> GetStatusAsync();

        IPiccoloCommand<IDevGetStatusV1Response> CreateCommand();
    }
}
