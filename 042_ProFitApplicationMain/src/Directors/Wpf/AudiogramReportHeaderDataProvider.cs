/*
 * Provides the header fields for the audiogram report. The version, header image and client names
 * come from common report data fetched once in the constructor, and the session date comes from
 * the caller. UseDateOfTest is fixed to true, matching the flag the audiogram report director sets
 * on its common report data.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.Reports.Header;
using ProFit.Application.MVC;
using System;
using System.Windows.Media;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class AudiogramReportHeaderDataProvider : IReportHeaderDataProvider
    {
        public AudiogramReportHeaderDataProvider(DateTime sessionDate)
        {
            var commonReportData = GetCommonReportData();

            this.ApplicationVersion = commonReportData.SoftwareVersion;
            this.HeaderImage = commonReportData.ReportHeaderImage;
            this.PatientFirstName = commonReportData.ClientFirstName;
            this.PatientLastName = commonReportData.ClientLastName;
            this.SessionDate = sessionDate;
        }

        public string ApplicationVersion { get; private set; }
        public ImageSource HeaderImage { get; private set; }
        public string PatientFirstName { get; private set; }
        public string PatientLastName { get; private set; }
        public DateTime SessionDate { get; private set; }
        public bool UseDateOfTest => true;

        /// <summary>
        /// Fetches afresh on every call instead of reading the stored properties, and passes no
        /// fitting model to the controller.
        /// </summary>
        public CommonReportData GetCommonReportData()
        {
            var service = ProFit.Framework.Configuration.VersionNumberProvider.Instance;
            return FittingController.GetCommonReportData(model: null, versionNumberProvider: service, getReportHeaderImage: ReportHeaderWpfImageProvider.GetReportHeaderImage);
        }
    }
}
