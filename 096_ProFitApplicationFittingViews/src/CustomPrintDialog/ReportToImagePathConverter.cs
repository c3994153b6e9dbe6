/*
 * One-way WPF converter that maps a Report value to a pack URI for its preview image in the
 * application assembly. Reports without a case map to an empty string.
 */
using ProFit.Application.FittingLogicCore;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.CustomPrintDialog
{
	public class ReportToImagePathConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string root = "pack://application:,,,/ProFit.App;Component/PrintDialog/PreviewImages/";

			// Unboxing requires a boxed Report. Any other type throws InvalidCastException, and
			// null throws NullReferenceException.
			switch ((Report)value)
			{
				case Report.Audiogram:
					return root + "AudiogramReport.png";
				case Report.FittingReport:
					return root + "FittingReport.png";
				case Report.HearingLossSummary:
					return root + "HearingLossSummary.png";
				case Report.DeviceGuides:
					return root + "DeviceGuide.png";
				case Report.Verification:
					return root + "VerificationReport.png";
				case Report.Datalogs:
					return root + "DataLogReport.png";
				default:
					return string.Empty;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only Report to path is supported, so this binding must stay one-way.
			throw new NotSupportedException();
		}
	}
}
