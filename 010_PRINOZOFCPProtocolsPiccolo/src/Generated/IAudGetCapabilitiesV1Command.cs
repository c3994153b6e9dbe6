/*
 * Returns audio system capabilities as a set of integers; being a set, it holds each id only once.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudGetCapabilitiesV1Command : IIsSupportedCommand
    {
        Task<System.Collections.Generic.ISet<int>> GetCapabilitiesAsync();
        IPiccoloCommand<System.Collections.Generic.ISet<int>> CreateCommand();
    }
}
