/*
 * Supplies the shared report-a-problem feature with the installer's text and details. Most of the
 * text is label, tooltip and message text looked up through InstallerTranslator by string key. A
 * few values are read from installer state, and a few are fixed. Every member is an
 * expression-bodied getter, so nothing is cached and each read queries the translator,
 * OfficeSystem, TranslationContext or ProgramArgumentMode again. Literal text that does not change
 * with the locale is limited to the zip file name, the three save-and-clear strings, and the
 * Application, Country and TargetAudience values.
 */
using ProFit.Framework.Components;
using ProFit.Framework.UnhandledExceptions.ReportAProblem;
using ProFit.Setup.InstallProcess;
using ProFit.Setup.Translation;
using ProFit.Setup.ViewModel;
using ProFitStringEnums;
using System.Data;

namespace ProFit.Setup
{
    /// <summary>
    /// Implements IReportAProblemDataProvider, so the shared reporting UI can run inside the
    /// installer with installer-specific text and identification.
    /// </summary>
    public class InstallerReportAProblemDataProvider : IReportAProblemDataProvider
    {
        /// <summary>
        /// The key is resolved on every read; the resulting string is never stored in this class.
        /// </summary>
        public string ExperiencingAnIssueSubHeader => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerExperiencingAnIssueSubHeader);

        public string ExperiencingAnIssueMessage => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerExperiencingAnIssueMessage);

        public string Description => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerProblemDescription);

        public string OptionalGhostText => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerOptionalGhostText);

        public string ContactName => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerReportAProblemContactName);

        public string EmailOrPhoneNumber => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerProblemEmailOrPhoneNumber);

        public string AccountNumber => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerAccountNumber);

        public string ContactMe => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerReportAProblemContactMe);

        public string ContactMeInfoTooltip => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerReportAProblemContactMeInfoTooltip);

        public string Required => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerRequired);

        public string IncludeNoahLogs => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerIncludeNoahLogs);

        public string IncludeNoahLogsInfoTooltip => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerIncludeNoahLogsInfoTooltip);

        public string IncludeDiagnosticData => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerIncludeDiagnosticData);

        public string IncludeDiagnosticDataInfoTooltip => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerIncludeDiagnosticDataInfoTooltip);

        public string LogFile => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerProblemLogFile);

        /// <summary>
        /// A fixed, untranslated file name for the log archive, the same in every locale.
        /// </summary>
        public string ZipFileName => "ProFit_Install_Log.z_p";

        public string SendLogFiles => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerSendLogFiles);

        /// <summary>
        /// This is a format string, not finished text, so whoever displays it must supply the
        /// format arguments.
        /// </summary>
        public string SendLogFilesErrorMessageFormat => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerProblemSendErrorMessageFormat);

        public string SaveToDesktop => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerSaveToDesktop);

        public string SaveToDesktopConfirmationHeader => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerProblemSaveToDesktopConfirmationHeader);

        public string SaveToDesktopConfirmationMessageFormat => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerProblemSaveToDesktopConfirmationMessageFormat);

        public string SaveToDesktopFailedMessage => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerProblemSaveToDesktopFailedMessage);

        public string OK => InstallerTranslator.GetString(ProFitInstallerStringKeys.OkButtonText);

        /// <summary>
        /// Unlike its neighbours, this string and the two after it are literal English and do not
        /// go through the translator.
        /// </summary>
        public string SaveToDesktopAndClear => "Save to Desktop and Clear";

        /// <summary>
        /// Holds a single {0} placeholder, so it needs exactly one argument through string.Format
        /// before it can be shown.
        /// </summary>
        public string SaveToDesktopAndClearConfirmationMessageFormat => "Log files have been cleared and saved to the desktop as {0}";

        public string SaveToDesktopAndClearFailedMessage => "Unable to clear and save the log files to the desktop.  Please contact your customer service representative.";

        public string ThankYouSubHeader => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerThankYouSubHeader);

        public string LogFilesSentMessage => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerLogFilesSentMessage);

        public string PreviousSubmissionsSubHeader => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerPreviousSubmissionsSubHeader);

        public string PreviousSubmissionsMessage => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerPreviousSubmissionsMessage);

        public string PreviousSubmissionsTableHeader => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerPreviousSubmissionsTableHeader);

        public string PreviousSubmissionsDateTimeColumnHeader => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerPreviousSubmissionsDateTimeColumnHeader);

        public string PreviousSubmissionsCodeColumnHeader => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerPreviousSubmissionsCodeColumnHeader);

        public string PreviousSubmissionsIssueColumnHeader => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerPreviousSubmissionsIssueColumnHeader);

        public string ViewPreviousSubmissions => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerViewPreviousSubmissions);

        public string BackToReportAProblem => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerBackToReportAProblem);

        public string Close => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerCloseButton);

        public string Done => InstallerTranslator.GetString(ProFitInstallerStringKeys.InstallerDoneButtonText);

        /// <summary>
        /// Decides whether the include-logs option appears at all, and mirrors
        /// OfficeSystem.IsNoah4Installed at the moment it is read.
        /// </summary>
        public bool ShowIncludeNoahLogs => ViewModel.OfficeSystem.IsNoah4Installed;

        public string Application => "Pro Fit";

        public string Country => string.Empty;

        public string TargetAudience => "Installer";

        /// <summary>
        /// Read from TranslationContext at access time, so it reports whichever locale is current
        /// at that moment.
        /// </summary>
        public string Locale => TranslationContext.CurrentLocale;

        /// <summary>
        /// The null-conditional operator yields null instead of throwing when CurrentVersion is
        /// null.
        /// </summary>
        public string ApplicationVersion => ProgramArgumentMode.Instance.CurrentVersion?.ToString();
    }
}
