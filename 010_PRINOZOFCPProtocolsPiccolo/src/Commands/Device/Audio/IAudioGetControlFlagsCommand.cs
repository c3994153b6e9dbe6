/*
 * Command contract that reads the current audio control flags from the device and returns them as
 * one AudioControlFlags value.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.GetControlFlagsV1 instead.")]
    public interface IAudioGetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<AudioControlFlags> GetAudioControlFlagsAsync();
    }
}
