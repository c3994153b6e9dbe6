/*
 * Contract for starting an NFMI RSSI test. Results are read with INfmiGetRssiTestResultsCommand.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StartRssiTestV1 instead.")]
    public interface INfmiStartRssiTestCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task StartRssiTestAsync();
    }
}
