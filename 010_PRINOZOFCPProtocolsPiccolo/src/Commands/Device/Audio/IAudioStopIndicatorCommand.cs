/*
 * Command contract that stops the indicator, the counterpart of starting a demo indicator; no
 * result is returned.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StopIndicatorV1 instead.")]
    public interface IAudioStopIndicatorCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task StopIndicatorAsync();
    }
}
