/*
 * Contract for reading the NFMI status, returned whole as one NfmiStatus value.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetStatusV1 instead.")]
    public interface IReadNfmiStatusCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<NfmiStatus> ReadNfmiStatusAsync();
    }
}
