/*
 * Command contract that returns the set of applet ids reported as supported on the audio side; a
 * set holds each id once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.GetAppletsV1 instead.")]
    public interface IAudioReadSupportedAppletsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ISet<int>> ReadSupportedAppletsCommandAsync();
    }
}
