/*
 * Contract for getting a report header image, either with no argument or from a caller-supplied
 * logo data provider.
 */
using System.Drawing;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore.ReportHeaderImageProvider
{
    public interface IReportHeaderImageProvider
    {
        Image GetReportHeaderImage();

        Image GetReportHeaderImage(IReportHeaderLogoDataProvider logoDataProvider);
    }
}
