/*
 * Maps a CROS device type to a Visibility for one-way WPF bindings. Three settable properties
 * choose the result for each type; by default a transmitter is hidden and every other type is
 * visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.GlobalViews.Toast
{
	public class CrosTypeToVisibilityConverter : IValueConverter
	{
		public CrosTypeToVisibilityConverter()
		{
			this.OnTransmitter = Visibility.Hidden;
			this.OnReceiver = Visibility.Visible;
			this.OnHearingAidOnly = Visibility.Visible;
		}

		public Visibility OnTransmitter { get; set; }
		public Visibility OnReceiver { get; set; }
		public Visibility OnHearingAidOnly { get; set; }

		#region IValueConverter Members

		public object Convert(object value,
							  Type targetType,
							  object parameter,
							  CultureInfo culture)
		{
			// The bound value must be a boxed CrosDeviceType; null or any other type makes this
			// cast throw.
			var crosType = (CrosDeviceType)value;

			if (crosType == CrosDeviceType.None)
			{
				return this.OnHearingAidOnly;
			}

			if (crosType == CrosDeviceType.Receiver)
			{
				return this.OnReceiver;
			}

			if (crosType == CrosDeviceType.Transmitter)
			{
				return this.OnTransmitter;
			}

			// Any type other than the three named falls back to the hearing-aid-only setting, the
			// same as None.
			return this.OnHearingAidOnly;
		}

		public object ConvertBack(object value,
								  Type targetType,
								  object parameter,
								  CultureInfo culture)
		{
			// Only one-way bindings work; a two-way binding throws when it tries to write back.
			throw new NotSupportedException();
		}

		#endregion
	}
}
