using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for a command that mutes or un-mutes the microphones.
    /// </summary>
    public interface IMicrophoneMuteToggle
    {
        /// <summary>
        /// Sets the microphone mute state.
        /// </summary>
        /// <param name="isMuting">True to mute the microphones, False to unmute.</param>
        Task SetMicrophoneMuteAsync(bool isMuting);
    }
}
