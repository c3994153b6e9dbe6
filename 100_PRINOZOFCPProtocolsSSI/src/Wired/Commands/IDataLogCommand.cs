/*
 * Provides asynchronous enable, disable and reset calls; the interface itself sets no order for
 * them.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IDataLogCommand
    {
        Task EnableAsync();
        Task DisableAsync();
        Task ResetAsync();
    }
}
