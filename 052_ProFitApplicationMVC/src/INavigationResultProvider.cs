/*
 * Exposes one read-only NavigationResult for callers to inspect.
 */
namespace ProFit.Application.MVC
{
    public interface INavigationResultProvider
    {
        NavigationResult NavigationResult { get; }
    }
}
