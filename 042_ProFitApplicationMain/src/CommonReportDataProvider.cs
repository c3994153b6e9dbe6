using System;
using System.ComponentModel.Composition;
using System.Windows.Media;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;

namespace ProFit.Application.Main;

/// <summary>
/// Report header data read from the common report data: in a fitting container the fitting
/// controller's exported Func&lt;CommonReportData&gt;, elsewhere the function a director hands in.
/// The data is read once, when the provider is made.
/// </summary>
[Export(typeof(IReportHeaderDataProvider))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class CommonReportDataProvider : IReportHeaderDataProvider
{
    [ImportingConstructor]
    public CommonReportDataProvider(Func<CommonReportData> getCommonReportData)
    {
        var commonReportData = getCommonReportData();

        ApplicationVersion = commonReportData.SoftwareVersion;
        HeaderImage = commonReportData.ReportHeaderImage;
        PatientFirstName = commonReportData.ClientFirstName;
        PatientLastName = commonReportData.ClientLastName;
        UseDateOfTest = commonReportData.UseDateOfTest;
        SessionDate = DateTime.Now;
    }

    public string ApplicationVersion { get; }
    public ImageSource HeaderImage { get; }
    public string PatientFirstName { get; }
    public string PatientLastName { get; }
    public DateTime SessionDate { get; }
    public bool UseDateOfTest { get; }
}
