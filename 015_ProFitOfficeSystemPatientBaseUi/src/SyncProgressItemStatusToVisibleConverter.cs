/*
 * Shows an element only when the bound SyncProgressItemStatus equals the status named,
 * case-insensitively, in the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
	public class SyncProgressItemStatusToVisibleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is SyncProgressItemStatus)
			{
				var statusValue = (SyncProgressItemStatus)Enum.Parse(typeof(SyncProgressItemStatus), parameter.ToString(), true);

				if ((SyncProgressItemStatus)value == statusValue)
					return Visibility.Visible;

				// Hidden rather than Collapsed, so the element keeps its layout space.
				return Visibility.Hidden;
			}

			// Any value that is not a status yields null.
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The conversion is one-way, so bindings using it should not write back.
			throw new NotImplementedException();
		}
	}
}
