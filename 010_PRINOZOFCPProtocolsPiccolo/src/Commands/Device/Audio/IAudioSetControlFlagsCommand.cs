/*
 * Command contract that changes audio control flags: controlFlags picks which flags are affected,
 * and the bool named setCommandFlagsToOne selects the direction of the change.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.SetControlFlagsV1 instead.")]
    public interface IAudioSetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task SetControlFlagsAsync(bool setCommandFlagsToOne, AudioControlFlags controlFlags);
    }
}
