/*
 * Supplies report header data: the image, patient names, application version, session date and a
 * date-of-test flag.
 */
using System;
using System.Windows.Media;

namespace ProFit.Application.FittingViews
{
	public interface IReportHeaderDataProvider
	{
		ImageSource HeaderImage { get; }
		string PatientFirstName { get; }
		string PatientLastName { get; }
		string ApplicationVersion { get; }
		DateTime SessionDate { get; }
		bool UseDateOfTest { get; }
	}
}
