/*
 * Exposes the selected report header option, the personal logo image path and four header text
 * lines, and raises LogoDataChanged when this logo data changes so consumers know to read it
 * again.
 */
using System;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore.ReportHeaderImageProvider
{
    /// <summary>
    /// ReportHeaderLogoDataProvider Interface
    /// Monitorize the ReportHeaderOptions logo (personal, manufacturer, text display)
    /// </summary>
    public interface IReportHeaderLogoDataProvider
    {
        event EventHandler LogoDataChanged;
        ReportHeaderOptions ReportHeaderSelectedOption { get; }
        string ReportHeaderPersonalImageFilePath { get; }
        string ReportHeaderTextLine1 { get; }
        string ReportHeaderTextLine2 { get; }
        string ReportHeaderTextLine3 { get; }
        string ReportHeaderTextLine4 { get; }
    }
}
