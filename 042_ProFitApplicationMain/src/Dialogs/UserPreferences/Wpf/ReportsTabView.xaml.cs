using System.Windows.Controls;

using Microsoft.Win32;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Zenrovio.Shared.Framework;
using System.Windows.Data;
using System;
using System.Windows;
using System.Globalization;
using ProFit.Framework.Preferences.UserPreferencesLogicCore.ReportHeaderImageProvider;
using ProFit.Application.FittingViews.Reports.Header;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    /// <summary>
    /// Interaction logic for ReportsTabView.xaml
    /// </summary>
    public partial class ReportsTabView : UserControl
    {
        public ReportsTabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Forces the toggle back to checked on every click, so clicking a checked button cannot
        /// uncheck it.
        /// </summary>
        private void ToggleButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked = true;
        }
    }

    /// <summary>
    /// This converter is used to ensure the correct report option (manufacturer logo/Personal logo/
    /// text) is selected in the preferences dialog UI as one of the radiobuttons is changed.
    /// </summary>
    public class ReportHeaderOptionToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Need to initialize these to the defaults in case they are never bound to
        /// target control radiobuttons (e.g. "Personal" and "Text")
        /// </summary>
        public ReportHeaderOptionToBoolConverter()
        {
            // The defaults stand for the manufacturer logo, which is used when XAML sets no flags.
            OnManufacturerLogo = true;
            OnPersonalLogo = false;
            OnTextLogo = false;
        }

        public bool OnManufacturerLogo { get; set; }
        public bool OnPersonalLogo { get; set; }
        public bool OnTextLogo { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ReportHeaderOptions reportChoice = (ReportHeaderOptions) value;

            if (reportChoice == ReportHeaderOptions.ManufacturerLogo)
            {
                return OnManufacturerLogo;
            }
            else if (reportChoice == ReportHeaderOptions.PersonalLogo)
            {
                return OnPersonalLogo;
            }
            else if (reportChoice == ReportHeaderOptions.UseText)
            {
              return OnTextLogo;
            }
            // Any other option value leaves the radio button's target at its default.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a button turning on writes back; turning off does nothing, since the newly
            // checked button in the group writes the new option.
            if ((bool) value)
            {
                // The flags are tested in order, so if several are set the manufacturer logo wins.
                if (OnManufacturerLogo)
                {
                    return ReportHeaderOptions.ManufacturerLogo;
                }
                else if (OnPersonalLogo)
                {
                    return ReportHeaderOptions.PersonalLogo;
                }
                else
                {
                    return ReportHeaderOptions.UseText;
                }
            }

            return Binding.DoNothing;
        }
    }
}
