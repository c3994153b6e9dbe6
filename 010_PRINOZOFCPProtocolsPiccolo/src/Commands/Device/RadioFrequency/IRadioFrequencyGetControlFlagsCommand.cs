/*
 * Contract for reading radio frequency control flags as a single RadioControlFlags value, with no
 * arguments.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.GetControlFlagsV2a instead.")]
    public interface IRadioFrequencyGetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<RadioControlFlags> GetControlFlagsAsync();
    }
}
