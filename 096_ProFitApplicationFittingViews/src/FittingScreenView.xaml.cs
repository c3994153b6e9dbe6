/*
 * Code-behind for the fitting screen view: it loads the XAML and reports each side's mute toggle
 * clicks to usage tracking.
 */
using ProFit.DataTracking;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews
{
    /// <summary>
    /// Interaction logic for FittingScreenView.xaml
    /// </summary>
    public partial class FittingScreenView : UserControl
    {
        public FittingScreenView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the toggle state after the click. Checked reports a mute; unchecked, or null
        /// through GetValueOrDefault, reports an unmute.
        /// </summary>
        void RightMute_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked.GetValueOrDefault())
            {
                TrackData.MuteClicked("Right");
            }
            else
            {
                TrackData.UnmuteClicked("Right");
            }
        }

        /// <summary>
        /// Same as the right handler, with the "Left" label.
        /// </summary>
        void LeftMute_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked.GetValueOrDefault())
            {
                TrackData.MuteClicked("Left");
            }
            else
            {
                TrackData.UnmuteClicked("Left");
            }
        }

    }
}
