/*
 * Picks the tooltip text for a combo box item in a multi-value binding. The first bound value
 * supplies the list of tooltips and the second the selected index; for example, index 2 with three
 * tooltips returns the third.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using PRINOZO.VirtualFitting.Features.PowerManagement;
using ProFit.Application.FittingViews.FittingSummary.Status;

namespace ProFit.Application.FittingViews.FittingSummary
{
	public class ComboItemToTooltipConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				IList<string> tooltips = null;

				if (values[0] is List<AdjustmentStatusValue<PowerOnDelayLength>> tooltipValue)
				{
					tooltips = tooltipValue.Select(x => x.ToString()).ToList();
				}
				else if (values[0] is List<AdjustmentStatusValue<bool>> boolTooltipValue)
				{
					tooltips = boolTooltipValue.Select(x => x.ToString()).ToList();
				} 
				else
				{
					// Any other first value must be a string array; otherwise this cast throws.
					tooltips = (string[])values[0];
				}        

				int comboIndex = (int)values[1];
				return tooltips[comboIndex];
			}
			catch
			{
				// Wrong types, a null list or an out-of-range index all give an empty tooltip
				// instead of an exception.
				return string.Empty;
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
