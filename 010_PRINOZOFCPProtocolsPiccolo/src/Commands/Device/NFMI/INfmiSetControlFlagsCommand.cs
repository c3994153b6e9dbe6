/*
 * Contract for changing NFMI control flags.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.SetControlFlagsV1 instead.")]
    public interface INfmiSetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// setCommandFlagsToOne chooses setting or clearing the given bits.
        /// </summary>
        Task SetControlFlagsAsync(bool setCommandFlagsToOne, NfmiControlFlags controlFlags);
    }
}
