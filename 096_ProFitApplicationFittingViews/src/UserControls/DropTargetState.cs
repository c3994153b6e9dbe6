/*
 * State of a drop target during a drag: default, allowed or not allowed.
 */
namespace ProFit.Application.FittingViews.UserControls
{
    public enum DropTargetState
    {
        Default,
        Allowed,
        NotAllowed,
    }
}
