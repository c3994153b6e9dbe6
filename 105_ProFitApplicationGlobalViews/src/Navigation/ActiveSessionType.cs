/*
 * Names four kinds of active session; None is listed first, so it is the default value.
 */
namespace ProFit.Application.GlobalViews.Navigation
{
    public enum ActiveSessionType
    {
        None,
        Retrieved,
        Simulated,
        Live
    }
}
