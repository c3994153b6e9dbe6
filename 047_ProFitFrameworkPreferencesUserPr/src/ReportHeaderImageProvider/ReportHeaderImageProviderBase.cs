/*
 * Routes the parameterless image request into the abstract overload, so subclasses build the image
 * once, from whichever logo data provider they are given.
 */
using PRINOZO.VirtualFitting.Services;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using System.Drawing;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore.ReportHeaderImageProvider
{
    public abstract class ReportHeaderImageProviderBase : IReportHeaderImageProvider
    {
        public Image GetReportHeaderImage()
        {
            // A new facade is created on every call and passed in as the logo data provider;
            // nothing is cached between calls.
            ReportTabUserPreferencesFacade reportTabUserPreferencesFacade = new ReportTabUserPreferencesFacade();
            return this.GetReportHeaderImage(reportTabUserPreferencesFacade);
        }

        public abstract Image GetReportHeaderImage(IReportHeaderLogoDataProvider dataProvider);
    }
}
