/*
 * WPF value converter that returns OnTrue when the bound DeviceType equals the DeviceType given as
 * ConverterParameter, and OnFalse otherwise. It works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.AcousticOptions
{
    public class DeviceTypeVisibilityConverter : IValueConverter
    {
        public Visibility OnTrue { get; set; }
        public Visibility OnFalse { get; set; }

        public DeviceTypeVisibilityConverter()
        {
            OnTrue = Visibility.Visible;
            OnFalse = Visibility.Collapsed;
        }

        /// <summary>
        /// Value and parameter must both be DeviceType values, otherwise the result is null. OnTrue
        /// and OnFalse can be reassigned, for example to swap the two visibilities.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DeviceType && parameter is DeviceType)
            {
                var deviceType = (DeviceType)value;
                var type = (DeviceType)parameter;

                return deviceType == type ? OnTrue : OnFalse;
            }
            return null;
        }

        /// <summary>
        /// ConvertBack always returns null, so two-way bindings never write a value back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
