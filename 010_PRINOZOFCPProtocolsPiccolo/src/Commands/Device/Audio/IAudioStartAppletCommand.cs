/*
 * Command contract that starts the applet named by appletId, passing it one byte of argument; no
 * result is returned.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartAppletV1 instead.")]
    public interface IAudioStartAppletCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task StartAppletAsync(int appletId, byte appletArgument);
    }
}
