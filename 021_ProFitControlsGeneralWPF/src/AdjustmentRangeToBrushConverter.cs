/*
 * Turns four doubles (range minimum, range maximum, selection start, selection end) into a
 * vertical LinearGradientBrush whose colour bands match where the selection sits in the range.
 * ConvertBack throws, so the converter only suits one-way multi-bindings.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ProFit.Controls.General.WPF
{
	public class AdjustmentRangeToBrushConverter : IMultiValueConverter
	{
		#region Public Properties

		public Color MinColor { get; set; }

		public Color SelectionStartOutsideColor { get; set; }

		public Color SelectionInsideColor { get; set; }

		public Color SelectionEndOutsideColor { get; set; }

		public Color MaxColor { get; set; }

		#endregion Public Properties

		#region Public Methods

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Any value that is not a double yields a null brush, such as
			// DependencyProperty.UnsetValue while a binding is still unresolved.
			if (!values.All((o) => o is double))
				return null;

			double minVal = (double)values[0];
			double maxVal = (double)values[1];

			double selectionStart = (double)values[2];
			double selectionEnd = (double)values[3];

			// A ratio is the value's fraction of the range: min 0, max 50, start 10 and end 30
			// give 0.2 and 0.6. Equal min and max make the divisor zero.
			double selectionStartRatio = (selectionStart - minVal) / (maxVal - minVal);
			double selectionEndRatio = (selectionEnd - minVal) / (maxVal - minVal);

			var gradientBrush = new LinearGradientBrush()
			{
				StartPoint = new Point(0, 0),
				EndPoint = new Point(0, 1)
			};

			// Two stops at one offset make a hard edge. In the example, MinColor fills 0 to 0.2,
			// blends to SelectionInsideColor at the midpoint 0.4, reaches SelectionEndOutsideColor
			// at 0.6, and MaxColor then fills to 1.
			GradientStopCollection gradientStops = new GradientStopCollection();
			gradientStops.Add(new GradientStop(MinColor, 0.0));
			gradientStops.Add(new GradientStop(MinColor, selectionStartRatio));
			gradientStops.Add(new GradientStop(SelectionStartOutsideColor, selectionStartRatio));
			gradientStops.Add(new GradientStop(SelectionInsideColor, selectionStartRatio + ((selectionEndRatio - selectionStartRatio) / 2)));
			gradientStops.Add(new GradientStop(SelectionEndOutsideColor, selectionEndRatio));
			gradientStops.Add(new GradientStop(MaxColor, selectionEndRatio));
			gradientStops.Add(new GradientStop(MaxColor, 1.0));

			gradientBrush.GradientStops = gradientStops;

			return gradientBrush;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion Public Methods
	}
}
