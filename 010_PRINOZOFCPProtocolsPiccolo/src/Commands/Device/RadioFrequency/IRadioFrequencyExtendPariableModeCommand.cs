/*
 * Contract for extending the radio's pairable mode. Keep the type name's spelling, because other
 * code refers to it.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.ExtendPairableModeV1 instead.")]
    public interface IRadioFrequencyExtendPariableModeCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task ExtendPairableModeAsync();
    }
}
