/*
 * Animation a drag source asks for when its drag ends.
 */
namespace ProFit.Controls.General.WPF.DragAndDrop
{
    public enum DropAnimation
    {
        None,
        SlideToStartPoint,
        SlideToDestinationPoint,
        Shrink
    }
}
