/*
 * Contract for changing radio frequency control flags.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.SetControlFlagsV2a instead.")]
    public interface IRadioFrequencySetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// setCommandFlagsToOne chooses setting or clearing the given bits.
        /// </summary>
        Task SetControlsAsync(bool setCommandFlagsToOne, RadioControlFlags controlFlags);
    }
}
