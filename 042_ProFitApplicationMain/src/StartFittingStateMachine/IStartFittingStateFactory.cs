/*
 * Creates a start fitting state of any type T derived from StartFittingStateBase, either without
 * arguments or with supplied parameters.
 */
using ProFit.Application.Main.StartFittingStateMachine.States;

namespace ProFit.Application.Main.StartFittingStateMachine
{
    public interface IStartFittingStateFactory
    {
        T CreateStartFittingState<T>() where T : StartFittingStateBase;
        T CreateStartFittingState<T>(params object[] providedParams) where T : StartFittingStateBase;
    }
}
