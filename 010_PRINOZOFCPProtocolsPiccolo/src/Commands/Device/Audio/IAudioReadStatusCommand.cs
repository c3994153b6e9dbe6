/*
 * Command contract that reads the audio status word and returns it as combined AudioStatusFlags
 * bits.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.GetStatusV1 instead.")]
    public interface IAudioReadStatusCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<AudioStatusFlags> ReadAudioStatusCommandAsync();
    }
}
