/*
 * Command contract that reads the device's protocol version and returns it as a System.Version.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetProtocolVersionV1 instead.")]
    public interface IReadProtocolVersionCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<System.Version> ReadProtocolVersionAsync();
    }
}
