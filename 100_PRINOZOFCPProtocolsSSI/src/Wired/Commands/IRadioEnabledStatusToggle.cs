/*
 * Extends the empty radio status interface with one awaitable call that switches the radio on or
 * off.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IRadioEnabledStatusToggle : IRadioEnabledStatus
    {
        Task SetRadioEnabledAsync(bool enable);
    }
}
