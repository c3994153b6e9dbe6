/*
 * One awaitable call, with no arguments, that stops the indicator.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IStopIndicatorCommand
    {
        Task StopIndicatorAsync();
    }
}
