/*
 * Contract for authenticating to the device with a byte-array key. The task completes without a
 * value.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.AuthenticateV1 instead.")]
    public interface ISystemAuthenticateCommand: IHasCommandCode, IHasCapabilityBit
    {
        Task AuthenticateAsync(byte[] secretKey);
    }
}
