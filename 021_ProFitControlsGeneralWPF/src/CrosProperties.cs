namespace ProFit.Controls.General.WPF
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    using ProFit.Framework.Components;
    using ProFit.Framework.Configuration;

    /// <summary>
    /// A static class containing Cros Control Dependency Properties
    /// </summary>
    public static class CrosProperties
    {
        /// <summary>
        /// A dependency property (DP) indicating the <see cref="FittingSide"/> that should use this DP as a trigger to set this control's visibility to collapsed.
        /// When a control is set to <see cref="FittingSide"/>.None, that control should never be set to collapsed.
        /// The control is set to collapsed when the control's
        /// CrosVisibilityRulesThisSide DP value matches the CrosVisibilityRulesTransmitterSide DP value.
        /// </summary>
        public static readonly DependencyProperty CrosVisibilityRulesThisSideProperty = DependencyProperty.RegisterAttached(
            "CrosVisibilityRulesThisSide",
            typeof(FittingSide),
            typeof(CrosProperties),
            new FrameworkPropertyMetadata(FittingSide.None, FrameworkPropertyMetadataOptions.Inherits, propertyChangedCallback));

        /// <summary>
        /// A dependency property (DP) indicating the <see cref="FittingSide"/> that this DP will respond to as a trigger to set this control's visibility to collapsed.
        /// The control is set to collapsed when the control's
        /// CrosVisibilityRulesThisSide DP value matches the CrosVisibilityRulesTransmitterSide DP value.
        /// </summary>
        public static readonly DependencyProperty CrosVisibilityRulesTransmitterSideProperty = DependencyProperty.RegisterAttached(
            "CrosVisibilityRulesTransmitterSide",
            typeof(FittingSide),
            typeof(CrosProperties),
            new FrameworkPropertyMetadata(FittingSide.None, FrameworkPropertyMetadataOptions.Inherits, propertyChangedCallback));

        /// <summary>
        /// The app setting is read once, on first use, and then cached for the life of the process,
        /// so a change to the setting needs a restart.
        /// </summary>
        private static Lazy<bool> _showCrosTransmitterData = new Lazy<bool>(GetShowCrosTransmitterDataFlag);

        /// <summary>
        /// Gets a value indicating whether the CROS Transmitter info should be displayed.
        /// </summary>
        public static bool ShowCrosTransmitterData
        {
            get
            {
                return _showCrosTransmitterData.Value;
            }
        }

        /// <summary>
        /// Gets the FittingSide that should compare against the CrosVisibilityRulesTransmitterSide for collapsing a visual that has a Binding to it's visibility.
        /// </summary>
        public static FittingSide GetCrosVisibilityRulesThisSide(DependencyObject obj)
        {
            return (FittingSide)obj.GetValue(CrosVisibilityRulesThisSideProperty);
        }

        /// <summary>
        /// Sets the FittingSide that should compare against the CrosVisibilityRulesTransmitterSide for collapsing a visual that has a Binding to it's visibility.
        /// </summary>
        public static void SetCrosVisibilityRulesThisSide(DependencyObject obj, FittingSide value)
        {
            obj.SetValue(CrosVisibilityRulesThisSideProperty, value);
        }

        /// <summary>
        /// Gets the FittingSide that should compare as the transmitter side for collapsing a visual that has a Binding to it's visibility.
        /// </summary>
        public static FittingSide GetCrosVisibilityRulesTransmitterSide(DependencyObject obj)
        {
            return (FittingSide)obj.GetValue(CrosVisibilityRulesTransmitterSideProperty);
        }

        /// <summary>
        /// Sets the FittingSide that should compare as the transmitter side for collapsing a visual that has a Binding to it's visibility.
        /// </summary>
        public static void SetCrosVisibilityRulesTransmitterSide(DependencyObject obj, FittingSide value)
        {
            obj.SetValue(CrosVisibilityRulesTransmitterSideProperty, value);
        }

        /// <summary>
        /// Both attached properties inherit down the element tree, so this runs on descendants as
        /// well as on the element the value was set on.
        /// </summary>
        private static void propertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnPropertyCallback(d);
        }

        // Common Setter logic 
        private static void OnPropertyCallback(DependencyObject d)
        {
            // Short  circuit when we show the data.
            if (ShowCrosTransmitterData)
            {
                // When transmitter data is shown, nothing is hidden or forwarded. The later checks
                // of this flag therefore always pass.
                return;
            }

            // Set data if relevant controls are found
            if (d is BinauralAdjustmentSlider)
            {
                // The known composite controls get the transmitter side passed on, rather than
                // being collapsed. A None value is never forwarded, so an earlier side stays in
                // place.
                if (GetCrosVisibilityRulesTransmitterSide(d) != FittingSide.None && !ShowCrosTransmitterData)
                {
                    (d as BinauralAdjustmentSlider).CrosTransmitterSide = GetCrosVisibilityRulesTransmitterSide(d);
                }

                return;
            }

            if (d is BinauralPositionControl)
            {
                if (GetCrosVisibilityRulesTransmitterSide(d) != FittingSide.None && !ShowCrosTransmitterData)
                {
                    (d as BinauralPositionControl).CrosTransmitterSide = GetCrosVisibilityRulesTransmitterSide(d);
                }

                return;
            }

            if (d is OptionRadioButtonUserControl)
            {
                if (GetCrosVisibilityRulesTransmitterSide(d) != FittingSide.None && !ShowCrosTransmitterData)
                {
                    (d as OptionRadioButtonUserControl).CrosTransmitterSide = GetCrosVisibilityRulesTransmitterSide(d);
                }

                return;
            }

            if (d is BinauralValuesControl)
            {
                if (GetCrosVisibilityRulesTransmitterSide(d) != FittingSide.None && !ShowCrosTransmitterData)
                {
                    (d as BinauralValuesControl).CrosTransmitterSide = GetCrosVisibilityRulesTransmitterSide(d);
                }

                return;
            }

            if (d is FrameworkElement)
            {
                FittingSide receiverSide = GetCrosVisibilityRulesThisSide(d);
                // A plain element is collapsed only when its own side is a real side and equals
                // the transmitter side. None and Unknown never collapse anything.
                if (receiverSide != FittingSide.None && receiverSide != FittingSide.Undefined && receiverSide == GetCrosVisibilityRulesTransmitterSide(d) && !ShowCrosTransmitterData)
                {
                    // The Visibility binding is removed first, so that a later binding update
                    // cannot make the element visible again. The collapse is never undone here,
                    // even if the sides change later.
                    BindingOperations.ClearBinding(d, UIElement.VisibilityProperty);
                    (d as FrameworkElement).Visibility = Visibility.Collapsed;
                }

                return;
            }
        }

        // This method looks for an AppSetting entry.  If none exists, then the method returns false.  If the item exists and it's value == "true", it returns true.
        private static bool GetShowCrosTransmitterDataFlag()
        {
            string flag = AppConfigSettings.GetAppSettingFromAnywhere("ShowCrosTransmitterData");
            // Comparison is case-insensitive, so "true" or "True" both give true; a missing or
            // empty setting gives false.
            return (string.IsNullOrEmpty(flag)) ? false : flag.ToUpper(System.Globalization.CultureInfo.CurrentCulture) == "TRUE";
        }
    }
}
