using ProFit.Application.FittingViews.Graphing;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView
{
    /// <summary>
    /// Interaction logic for DetailView.xaml
    /// </summary>
    public partial class DetailView : UserControl
    {
        public DetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wheel event is marked handled and raised again on the graph's parent, so the outer
        /// ScrollViewer scrolls instead of the graph taking the input.
        /// </summary>
        private void _graphControl_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Forwards mouse input to the ScrollViewer, so that the buttons would be scroll when the user mouse wheels over the graph
            if (!e.Handled)
            {
                e.Handled = true;
                var mouseWheelEventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                mouseWheelEventArg.RoutedEvent = MouseWheelEvent;
                mouseWheelEventArg.Source = sender;
                GraphControl graph = sender as GraphControl;
                // This relies on the sender being a GraphControl whose parent is a UIElement.
                UIElement outerScrollViewer = graph.Parent as UIElement;
                outerScrollViewer.RaiseEvent(mouseWheelEventArg);
            }
        }
    }
}
