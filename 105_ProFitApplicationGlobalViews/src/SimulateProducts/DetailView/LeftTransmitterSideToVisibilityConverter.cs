/*
 * Maps a Side value to a Visibility: Side.Left gives OnTransmitter, and every other side gives
 * OnNotTransmitter. The defaults hide the element for Left and show it otherwise, and XAML can set
 * both properties.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView
{
    public class LeftTransmitterSideToVisibilityConverter : IValueConverter
    {
        public LeftTransmitterSideToVisibilityConverter()
        {
            OnTransmitter = Visibility.Hidden;
            OnNotTransmitter = Visibility.Visible;
        }

        public Visibility OnTransmitter { get; set; }
        public Visibility OnNotTransmitter { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast unboxes, so the bound value has to be a boxed Side.
            if ((Side)value == Side.Left)
                // *** Use for LEFT audiogram ***
                return OnTransmitter;
            else
                return OnNotTransmitter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back throws, so the binding has to be one-way.
            throw new NotImplementedException();
        }
    }
}
