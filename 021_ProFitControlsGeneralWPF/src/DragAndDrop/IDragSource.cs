/*
 * Contract for where a drag starts: supplies effects and data, then learns how the drag ended.
 */
using System.Windows;

namespace ProFit.Controls.General.WPF.DragAndDrop
{
    public interface IDragSource
    {
        DragDropEffects GetDragEffects(object dataContext);
        object GetData(object dataContext);
        void OnDragStart(FrameworkElement sourceItem = null);
        DropAnimation OnDragEnd(IDropTarget dropTarget);
        void OnDragAborted();
    }
}
