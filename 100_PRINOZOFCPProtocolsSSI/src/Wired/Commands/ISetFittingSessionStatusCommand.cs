/*
 * Extends IFittingSessionStatus with a per-type support check and an awaitable call that sets the
 * fitting session type.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface ISetFittingSessionStatusCommand : IFittingSessionStatus
    {
        bool IsFittingSessionTypeSupported(FittingSessionType fittingSessionType);
        Task SetFittingSessionAsync(FittingSessionType fittingSessionType);
    }
}
