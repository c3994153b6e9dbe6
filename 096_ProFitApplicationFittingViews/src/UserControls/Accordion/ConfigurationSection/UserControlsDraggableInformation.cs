using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ProFit.Controls.General.WPF.DragAndDrop;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection
{
    /// <summary>
    /// The drag area of a tile in the configuration panel. A function tile (IsFunction) is a drag source: its
    /// function view model hands out the dragged data; a gesture tile is a drop target when its view model is one.
    /// </summary>
    public class UserControlsDraggableInformation : UserControl
    {
        public static readonly DependencyProperty IsFunctionProperty =
            DependencyProperty.Register(nameof(IsFunction), typeof(bool), typeof(UserControlsDraggableInformation), new PropertyMetadata(false, OnIsFunctionChanged));

        public UserControlsDraggableInformation()
        {
            // A transparent background makes the whole tile hit-testable for the drag.
            Background = Brushes.Transparent;
            DataContextChanged += (s, e) => Wire();
        }

        public bool IsFunction
        {
            get { return (bool)GetValue(IsFunctionProperty); }
            set { SetValue(IsFunctionProperty, value); }
        }

        private static void OnIsFunctionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UserControlsDraggableInformation)d).Wire();
        }

        private void Wire()
        {
            DragBehavior.SetDragSource(this, IsFunction ? DataContext as IDragSource : null);
            DragBehavior.SetDropTarget(this, IsFunction ? null : DataContext as IDropTarget);
        }
    }
}
