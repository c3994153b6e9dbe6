/*
 * Contract for reading NFMI control flags as a single NfmiControlFlags value, with no arguments
 * needed.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetControlFlagsV1 instead.")]
    public interface INfmiGetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<NfmiControlFlags> GetControlFlagsAsync();
    }
}
