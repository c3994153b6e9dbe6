/*
 * Contract for reading NFMI radio information, returned whole as one NfmiRadioInformation object.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetRadioInfoV1 instead.")]
    public interface INfmiGetRadioInfoCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<NfmiRadioInformation> GetRadioInfoAsync();
    }
}
