using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// A command that can stop tone.
    /// </summary>
    public interface ICanStopTone
    {
        /// <summary>
        /// Stops any generated tones.
        /// </summary>
        Task StopToneAsync();
    }
}
