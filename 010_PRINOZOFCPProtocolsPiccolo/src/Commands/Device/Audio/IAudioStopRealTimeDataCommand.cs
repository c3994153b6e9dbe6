/*
 * Command contract that stops real-time data, pairing with the start command; neither takes
 * arguments nor returns a result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StopRealTimeDataV1 instead.")]
    public interface IAudioStopRealTimeDataCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task StopRealTimeDataAsync();
    }
}
