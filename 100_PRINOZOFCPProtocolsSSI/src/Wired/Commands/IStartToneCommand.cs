/*
 * One awaitable call that starts a tone from a short frequency and a byte level.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IStartToneCommand
    {
        Task StartToneAsync(short frequency, byte level);
    }
}
