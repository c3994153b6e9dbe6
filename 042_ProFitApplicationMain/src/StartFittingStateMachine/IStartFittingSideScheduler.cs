namespace ProFit.Application.Main.StartFittingStateMachine
{
    /// <summary>
    /// Work the state machine runs later instead of at once.
    /// </summary>
    public delegate void StateMachineContinuationDelegate();

    /// <summary>
    /// This interface allows the state machine to schedule continuations.
    /// </summary>
    public interface IStateMachineContinuationScheduler
    {
        void ScheduleContinuation(StateMachineContinuationDelegate continuationDelegate);
    }
}
