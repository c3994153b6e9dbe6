/*
 * Code-behind for the upper graphs view. It places the left and right graph objects into their
 * content containers, sets each container's margin by graph type, and reports mute toggles to data
 * tracking.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.RealTime;
namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// Interaction logic for UpperGraphsView.xaml
    /// </summary>
    public partial class UpperGraphsView : UserControl
    {
        public UpperGraphsView(bool isUsingWPFGraphs)
        {
            InitializeComponent();
        }

        public object RightGraph
        {
            get { return rightGraphContainer.Content; }
            set 
            { 
                rightGraphContainer.Content = value;
                // The margin is set after the content so that it always matches the graph type
                // just assigned.
                SetContainerMargins(value, rightGraphContainer);
            }
        }

        private void SetContainerMargins(object value, ContentControl target)
        {
            // An AspectRatioDecorator gets a top margin of 30. Anything else, null included, gets
            // no top margin. Both cases keep a right margin of 1.
            if (value is AspectRatioDecorator)
            {
                target.Margin = new Thickness(0, 30, 1, 0);
            }
            else
            {
                target.Margin = new Thickness(0, 0, 1, 0);
            }
        }

        public object LeftGraph
        {
            get { return leftGraphContainer.Content; }
            set 
            { 
                leftGraphContainer.Content = value;
                SetContainerMargins(value, leftGraphContainer);
            }
        }

        private void RightMute_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; a null (indeterminate) state counts as unchecked and is
            // tracked as an unmute.
            if ((sender as ToggleButton).IsChecked ?? false)
            {                  
                DataTracking.TrackData.MuteClicked("Right");
            }
            else
            {
                DataTracking.TrackData.UnmuteClicked("Right");
            }
        }

        private void LeftMute_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as ToggleButton).IsChecked ?? false)
            {
                DataTracking.TrackData.MuteClicked("Left");
            }
            else
            {
                DataTracking.TrackData.UnmuteClicked("Left");
            }
        }
    }
}
