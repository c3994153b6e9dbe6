using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    /// <summary>
    /// Stops the tone the device is playing.
    /// </summary>
    public interface IAudioStopToneCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task StopToneAsync();
    }
}
