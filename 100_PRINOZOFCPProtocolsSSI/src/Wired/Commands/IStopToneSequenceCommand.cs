/*
 * Stops a tone sequence and offers both a blocking and an awaitable form of the call.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IStopToneSequenceCommand
    {
        void StopTone();
        Task StopToneAsync();
    }
}
