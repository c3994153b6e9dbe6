/*
 * Turns a bound multicurve level into legend text for the graph curve slot named by the converter
 * parameter. It returns an empty string when either number is zero, and it converts one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ProFitStringEnums;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FittingGraphs
{
	public class InputLevelToMulticurveLegendTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The parameter must be an integer string; it is parsed with the invariant culture so
			// markup values read the same in every locale.
			var curveLevel = int.Parse(parameter as string, CultureInfo.InvariantCulture);
			var mulitCurveClientLevel = value is int i ? i : 0;

			if (curveLevel == 0 || mulitCurveClientLevel == 0) return string.Empty;

			// Slots below 5 get the difference legend with both numbers: value 60 with parameter
			// "2" formats 60 and "2". Slot 5 and above name only the multicurve level.
			return curveLevel < 5
				? string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.CurveLegend_MulticurveDifference), mulitCurveClientLevel, parameter)
				: string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.CurveLegend_Multicurve), mulitCurveClientLevel);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
