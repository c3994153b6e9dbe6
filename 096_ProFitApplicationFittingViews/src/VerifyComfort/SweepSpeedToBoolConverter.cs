/*
 * Maps a sweep speed mode to a configurable bool for one-way bindings. Each instance picks which
 * speeds yield true; by default only slow does.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.VerifyComfort
{
	public class SweepSpeedToBoolConverter : IValueConverter
	{
		public bool OnSlow { get; set; }

		public bool OnMedium { get; set; }

		public bool OnFast { get; set; }

		public SweepSpeedToBoolConverter()
		{
			OnSlow = true;
			OnMedium = false;
			OnFast = false;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Mode 0 returns OnSlow, 1 returns OnMedium and 2 returns OnFast. Example: with the
			// defaults, 0 gives true and 2 gives false. Any other number gives UnsetValue, so the
			// binding uses its fallback.
			int sweepSpeedMode = (int)value;
			return sweepSpeedMode switch
			{
				0 => OnSlow, 
				1 => OnMedium, 
				2 => OnFast, 
				_ => DependencyProperty.UnsetValue, 
			};
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only one-way binding is possible with this converter.
			throw new NotSupportedException();
		}
	}
}
