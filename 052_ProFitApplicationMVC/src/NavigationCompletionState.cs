
namespace ProFit.Application.MVC
{
    /// <summary>
    /// Outcome of a navigation attempt.
    /// </summary>
    public enum NavigationCompletionState
    {
        Failed,
        Cancelled,
        Succeeded
    }
}
