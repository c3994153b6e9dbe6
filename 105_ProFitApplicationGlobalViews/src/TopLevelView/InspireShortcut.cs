/*
 * Shortcut actions: Redo and Undo.
 */
namespace ProFit.Application.GlobalViews.TopLevelView
{
    public enum InspireShortcut
    {
        Redo,
        Undo
    }
}
