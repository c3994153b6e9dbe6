/*
 * Code-behind for a per-side button control. It declares two attached boolean display flags that
 * any element can carry: advanced instrument info defaults to false and instrument name defaults
 * to true, and changing either forces a re-render. It also reports mute and unmute toggles for the
 * left and right side to TrackData.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ProFit.DataTracking;

namespace ProFit.Application.FittingViews.SideButtonControl
{
    public partial class SideButtonControl : UserControl
    {
        /// <summary>
        /// Shows advanced instrument information.
        /// </summary>
        public static readonly DependencyProperty ShowAdvancedInstrumentInfoProperty =
            DependencyProperty.RegisterAttached("ShowAdvancedInstrumentInfo", typeof(bool), typeof(SideButtonControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// The static Get/Set pair follows the naming pattern XAML needs in order to read and write
        /// the attached property on any DependencyObject.
        /// </summary>
        public static bool GetShowAdvancedInstrumentInfo(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowAdvancedInstrumentInfoProperty);
        }

        public static void SetShowAdvancedInstrumentInfo(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowAdvancedInstrumentInfoProperty, value);
        }

        /// <summary>
        /// Show instrument name.
        /// </summary>
        public static readonly DependencyProperty ShowInstrumentNameProperty =
            DependencyProperty.RegisterAttached("ShowInstrumentName", typeof(bool), typeof(SideButtonControl),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// The default of true means the name shows unless an element sets this property to false.
        /// </summary>
        public static bool GetShowInstrumentName(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowInstrumentNameProperty);
        }

        public static void SetShowInstrumentName(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowInstrumentNameProperty, value);
        }


        /// <summary>
        /// Loads the markup, creating its named elements and hooking up the event handlers it
        /// declares.
        /// </summary>
        public SideButtonControl()
        {
            InitializeComponent();
        }

        private void RightMute_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool. Comparing it with true counts an indeterminate (null)
            // state as unchecked, so that case is logged as an unmute. By the time Click fires,
            // the toggle has already flipped, so the value read here is the new state.
            if ((sender as ToggleButton).IsChecked == true)
                ProFit.DataTracking.TrackData.MuteClicked("Right");
            else
                ProFit.DataTracking.TrackData.UnmuteClicked("Right");
        }

        private void LeftMute_Click(object sender, RoutedEventArgs e)
        {
            // Same logic as the right side, reported under "Left".
            if ((sender as ToggleButton).IsChecked == true)
                ProFit.DataTracking.TrackData.MuteClicked("Left");
            else
                ProFit.DataTracking.TrackData.UnmuteClicked("Left");
        }
    }
}
