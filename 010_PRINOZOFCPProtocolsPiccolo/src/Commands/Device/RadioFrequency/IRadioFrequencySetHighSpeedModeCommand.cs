/*
 * Contract for switching the radio into high-speed mode. It has no arguments and no result, so
 * callers just await it.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.SetHighSpeedModeV1 instead.")]
    public interface IRadioFrequencySetHighSpeedModeCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task SetHighSpeedModeAsync();
    }
}
