/*
 * A command that fetches NFMI RSSI test results as chain and idle RSSI values, either directly or
 * as an IPiccoloCommand built through CreateCommand.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiGetRssiTestResultsV1Command : IIsSupportedCommand
    {
        Task<INfmiGetRssiTestResultsV1Response> GetRssiTestResultsAsync();
        IPiccoloCommand<INfmiGetRssiTestResultsV1Response> CreateCommand();
    }
}
