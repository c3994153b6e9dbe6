/*
 * Declares reading the device version info. The async call takes forceRead, defaulting to false,
 * while CreateCommand takes no arguments.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetVersionInfoV1Command : IIsSupportedCommand
    {
        Task<IDevGetVersionInfoV1Response> GetVersionInfoAsync(bool forceRead = false);

        IPiccoloCommand<IDevGetVersionInfoV1Response> CreateCommand();
    }
}
