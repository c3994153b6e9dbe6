/*
 * Lets an observer say whether an environment change can be completed.
 */
namespace ProFit.Application.FittingLogicCore
{
    public interface IEnvironmentChangeObserver
    {
        bool CanEnvironmentChangeBeCompleted();
    }
}
