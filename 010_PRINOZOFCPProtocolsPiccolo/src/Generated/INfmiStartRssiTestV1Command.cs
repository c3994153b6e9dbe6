/*
 * Starts an NFMI RSSI test with no arguments and no returned data;
 * INfmiGetRssiTestResultsV1Command reads the results.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiStartRssiTestV1Command : IIsSupportedCommand
    {
        Task StartRssiTestAsync();
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
