/*
 * Command contract for the audio no-operation command, which takes no arguments and completes
 * without a result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.NoOpV1 instead.")]
    public interface IAudioNoOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RunAudioNoOperationCommandAsync();
    }
}
