/*
 * Command contract that stops the running applet; it takes no applet id and returns no result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StopAppletV1 instead.")]
    public interface IAudioStopAppletCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task StopAppletAsync();
    }
}
