/*
 * Contract for fetching RSSI test results as two ints, Rssi and LongTermRssi. It pairs with
 * INfmiStartRssiTestCommand.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetRssiTestResultsV1 instead.")]
    public interface INfmiGetRssiTestResultsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<(int Rssi, int LongTermRssi)> GetRssiTestResultsAsync();
    }
}
