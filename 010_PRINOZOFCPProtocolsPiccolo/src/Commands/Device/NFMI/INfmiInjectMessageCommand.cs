/*
 * Contract for injecting a raw byte message. toRadio chooses the direction of delivery.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.InjectMessageV1 instead.")]
    public interface INfmiInjectMessageCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task InjectMessageAsync(bool toRadio, byte[] message);
    }
}
