/*
 * Contract for a drop target: reports allowed effects, tracks enter and leave, accepts drops, and
 * can reject drag sources.
 */
using System.Windows;

namespace ProFit.Controls.General.WPF.DragAndDrop
{
    public interface IDropTarget
    {
        DragDropEffects GetDropEffects(object dataObject);
        void Drop(object dataObject, FrameworkElement sourceItem, FrameworkElement scopeItem);
        void OnDragEnter(object dataObject);
        void OnDragLeave(object dataObject);
        bool CompatibleWithDragSource(IDragSource dragSource);
    }
}
