/*
 * Declares a discovery-info query whose response carries version bytes and extra data, either
 * awaited directly or built as a command.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiGetDiscoveryInfoV1Command : IIsSupportedCommand
    {
        Task<ILpiGetDiscoveryInfoV1Response> GetDiscoveryInfoAsync();

        IPiccoloCommand<ILpiGetDiscoveryInfoV1Response> CreateCommand();
    }
}
