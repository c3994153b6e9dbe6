/*
 * Tells state machines whether committing changes needs a manual context refresh.
 */
namespace ProFit.Framework.Communications
{
    public interface IStateMachineFittingServices
    {
        bool ManualRefreshContextWhenCommittingChanges { get; }
    }
}
