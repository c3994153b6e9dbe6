/*
 * Code-behind for a programmer list control that exposes bindable options to its host. These are a
 * command parameter for session connect and two flags that filter which programmer families
 * appear, both defaulting to true. It also exposes a FirstSelectedItemPosition value. An inner
 * detected-aid panel reports its first selected item position through a change event, and the
 * handler copies that value into this control's own property so a parent can bind to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.GetStarted
{
    /// <summary>
    /// This control allows us to call out specific rules with states and things like visibility.
    /// </summary>
    public partial class ProgrammerContent : UserControl
    {
        public ProgrammerContent()
        {
            InitializeComponent();
        }

        #region Dependency Properties

        /// <summary>
        /// Holds an arbitrary object with a null default; nothing in this code-behind reads it.
        /// </summary>
        public static readonly DependencyProperty SessionConnectCommandParameterProperty =
            DependencyProperty.Register(
                "SessionConnectCommandParameter",
                typeof(object),
                typeof(ProgrammerContent),
                new PropertyMetadata(null));

        public object SessionConnectCommandParameter
        {
            get { return GetValue(SessionConnectCommandParameterProperty); }
            set { SetValue(SessionConnectCommandParameterProperty, value); }
        }

        #region Show/Hide individual programmer "family" types... used in 4.080

        /// <summary>
        /// Defaults to true, so the legacy family is shown unless a host sets this to false.
        /// </summary>
        public static readonly DependencyProperty ShowLegacyDevicesProperty = DependencyProperty.Register(
            "ShowLegacyDevices",
            typeof(bool),
            typeof(ProgrammerContent),
            new PropertyMetadata(true));

        /// <summary>
        /// Will show legacy MC830 type programmers. The MC840 type programmer will still be shown.
        /// </summary>
        public bool ShowLegacyDevices
        {
            get => (bool)GetValue(ShowLegacyDevicesProperty);
            set => SetValue(ShowLegacyDevicesProperty, value);
        }

        /// <summary>
        /// Defaults to true, so these programmers are listed unless a host turns the flag off.
        /// </summary>
        public static readonly DependencyProperty ShowWindowsBluetoothPowerCycleRequiredDevicesProperty = DependencyProperty.Register(
            "ShowWindowsBluetoothPowerCycleRequiredDevices",
            typeof(bool),
            typeof(ProgrammerContent),
            new PropertyMetadata(true));

        /// <summary>
        /// Will show non-bluegiga type programmers.
        /// </summary>
        public bool ShowWindowsBluetoothPowerCycleRequiredDevices
        {
            get => (bool)GetValue(ShowWindowsBluetoothPowerCycleRequiredDevicesProperty);
            set => SetValue(ShowWindowsBluetoothPowerCycleRequiredDevicesProperty, value);
        }

        #endregion

        /// <summary>
        /// Stays at 0.0 until the inner panel reports a position.
        /// </summary>
        public static readonly DependencyProperty FirstSelectedItemPositionProperty = DependencyProperty.Register(
            "FirstSelectedItemPosition",
            typeof(double),
            typeof(ProgrammerContent),
            new PropertyMetadata(default(double)));

        public double FirstSelectedItemPosition
        {
            get => (double)GetValue(FirstSelectedItemPositionProperty);
            set => SetValue(FirstSelectedItemPositionProperty, value);
        }

        #endregion

        private void DetectedAidPanel_OnFirstSelectedItemPositionChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a double is copied across; a null or non-double new value is ignored, and the
            // last position is kept.
            if (e.NewValue is double doubleValue)
            {
                FirstSelectedItemPosition = doubleValue;
            }
        }
    }
}
