/*
 * Reads the current FittingSide and updates it asynchronously; updateDeviceLiveFittingMode
 * defaults to true when omitted.
 */
using ProFit.Framework.Components;
using System.Threading.Tasks;

namespace ProFit.Application.Main.StartFittingStateMachine
{
    public interface IFittingSideAccess
    {
        FittingSide FittingSide { get; }

        Task UpdateFittingSideAsync(FittingSide side, bool updateDeviceLiveFittingMode = true);
    }
}
