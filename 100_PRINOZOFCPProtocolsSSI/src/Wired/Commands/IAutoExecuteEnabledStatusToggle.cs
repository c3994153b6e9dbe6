/*
 * Adds an asynchronous setter to the read-only auto-execute flag it extends.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IAutoExecuteEnabledStatusToggle : IAutoExecuteEnabledStatus
    {
        Task SetAutoExecuteEnabledAsync(bool enabled);
    }
}
