
namespace ProFit.Application.MVC
{
    /// <summary>
    /// Outcome of a navigation attempt.
    /// </summary>
    public enum NavigationCompletionState
    {
        Failed,
        Cancelled,
        Succeeded,

        // 042 Commands/Directors: names the commands and directors use (another version's names of the declared states)
        Success = Succeeded,
        TaskCanceled = Cancelled,
    }
}
