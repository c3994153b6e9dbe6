/*
 * Value converter that builds a new SelectionTracker on every conversion; a value that is not a
 * FrequencyRangeMapping gives a tracker with no mapping. One-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.FrequencyRangeSelection
{
	public class SelectionTrackerCreator : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return new SelectionTracker(value as FrequencyRangeMapping);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
