/*
 * Gives a faded brush for a side: the Left or Right brush is desaturated through RemoveSaturation
 * and shown at reduced opacity. It derives from DependencyObject so that both brushes can be set
 * by binding or resource in markup.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ProFit.Controls.General.WPF
{
    public class SideToSaturatedColorWithOpacityConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// The registration has no metadata, so the default is null until set.
        /// </summary>
        public static readonly DependencyProperty LeftBrushProperty =
            DependencyProperty.Register("LeftBrush", typeof(SolidColorBrush),
                typeof(SideToSaturatedColorWithOpacityConverter));

        public static readonly DependencyProperty RightBrushProperty =
            DependencyProperty.Register("RightBrush", typeof(SolidColorBrush),
                typeof(SideToSaturatedColorWithOpacityConverter));

        public SolidColorBrush LeftBrush
        {
            get => (SolidColorBrush)GetValue(LeftBrushProperty);
            set => SetValue(LeftBrushProperty, value);
        }

        public SolidColorBrush RightBrush
        {
            get => (SolidColorBrush)GetValue(RightBrushProperty);
            set => SetValue(RightBrushProperty, value);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Input that is not a FittingSide gives UnsetValue.
            if (!(value is FittingSide))
            {
                return DependencyProperty.UnsetValue;
            }

            FittingSide side = (FittingSide)value;
            SolidColorBrush result = null;

            // Only Right and Left pick a brush. Binaural, None, Undefined or an unset brush all
            // give UnsetValue.
            if (side == FittingSide.Right)
            {
                result = RightBrush;
            }
            else if (side == FittingSide.Left)
            {
                result = LeftBrush;
            }

            if (result == null)
            {
                return DependencyProperty.UnsetValue;
            }

            result = result.RemoveSaturation();
            // The desaturated brush is drawn at 30 percent opacity.
            result.Opacity = 0.3;

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
