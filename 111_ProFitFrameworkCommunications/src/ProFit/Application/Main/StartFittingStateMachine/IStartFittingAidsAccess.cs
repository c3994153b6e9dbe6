/*
 * Lets a caller replace the current pair of start-fitting aids with a new read-only pair.
 */
namespace ProFit.Application.Main.StartFittingStateMachine
{
    using ProFit.Framework.Components;
    using ProFit.Framework.Communications.Interfaces;

    public interface IStartFittingAidsAccess
    {
        void UpdateStartFittingAids(IReadOnlyPair<IStartFittingAid> newStartFittingAids);
    }
}
