using System;
using System.Windows.Data;
using System.Windows;                           // For Visibility enum.
using System.Windows.Data;                      // For value converter.

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Converts the Binaural mode into a visibility property.
    /// </summary>
    [ValueConversion(typeof(BinauralComboBoxMode), typeof(Visibility))]
    public class BinauralComboBoxModeToVisibilityConverter : IValueConverter
    {
        #region Properties and Fields.

        /// <summary>
        /// Visibility on standard mode.
        /// </summary>
        public Visibility OnStandard { get; set; }

        /// <summary>
        /// Visibility on mixed mode.
        /// </summary>
        public Visibility OnMixed { get; set; }

        #endregion

        #region Constructors.

        /// <summary>
        /// Constructor.
        /// </summary>
        public BinauralComboBoxModeToVisibilityConverter()
        {
            // Both modes start collapsed, so each converter instance in XAML has to set the mode
            // it should show on.
            this.OnStandard = Visibility.Collapsed;
            this.OnMixed = Visibility.Collapsed;
        }
        #endregion

        #region IValueConverter Members.
        /// <summary>
        /// Return the visibility configured for the provided mode.
        /// </summary>
        /// <param name="value">See IValueConverter.Value for description.</param>
        /// <param name="targetType">See IValueConverter.Value for description.</param>
        /// <param name="parameter">See IValueConverter.Value for description.</param>
        /// <param name="culture">See IValueConverter.Value for description.</param>
        /// <returns>See IValueConverter.Value for description.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a BinauralComboBoxMode, such as a null during binding setup,
            // makes this cast throw.
            var mode = (BinauralComboBoxMode)value;

            if (mode == BinauralComboBoxMode.Standard)
            {
                return this.OnStandard;
            }
            else if (mode == BinauralComboBoxMode.Mixed)
            {
                return this.OnMixed;
            }

            // Any other enum value collapses the element.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="value">See IValueConverter.Value for description.</param>
        /// <param name="targetType">See IValueConverter.Value for description.</param>
        /// <param name="parameter">See IValueConverter.Value for description.</param>
        /// <param name="culture">See IValueConverter.Value for description.</param>
        /// <returns>See IValueConverter.Value for description.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
