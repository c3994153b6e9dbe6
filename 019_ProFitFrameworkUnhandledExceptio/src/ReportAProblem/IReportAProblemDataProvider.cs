/*
 * Supplies the Report a Problem dialog with its captions, messages, tooltips and column headers as
 * read-only strings, plus one boolean. ReportAProblemViewModel reads four button captions from
 * here and passes the same provider on to every step view model and to the previous submissions
 * table. One implementation therefore feeds the text of the whole dialog.
 */
namespace ProFit.Framework.UnhandledExceptions.ReportAProblem
{
    public interface IReportAProblemDataProvider
    {
        string ExperiencingAnIssueSubHeader { get; }
        string ExperiencingAnIssueMessage { get; }
        string Description { get; }
        string OptionalGhostText { get; }
        string ContactName { get; }
        string EmailOrPhoneNumber { get; }
        string AccountNumber { get; }
        string ContactMe { get; }
        string ContactMeInfoTooltip { get; }
        string IncludeNoahLogs { get; }
        string IncludeNoahLogsInfoTooltip { get; }
        string IncludeDiagnosticData { get; }
        string IncludeDiagnosticDataInfoTooltip { get; }
        string Required { get; }
        string LogFile { get; }
        string ZipFileName { get; }
        string SendLogFiles { get; }
        string SendLogFilesErrorMessageFormat { get; }
        string SaveToDesktop { get; }
        string SaveToDesktopConfirmationHeader { get; }
        string SaveToDesktopConfirmationMessageFormat { get; }
        string SaveToDesktopFailedMessage { get; }
        string OK { get; }
        string SaveToDesktopAndClear { get; }
        string SaveToDesktopAndClearConfirmationMessageFormat { get; }
        string SaveToDesktopAndClearFailedMessage { get; }
        string ThankYouSubHeader { get; }
        string LogFilesSentMessage { get; }
        string PreviousSubmissionsSubHeader { get; }
        string PreviousSubmissionsMessage { get; }
        string PreviousSubmissionsTableHeader { get; }
        string PreviousSubmissionsDateTimeColumnHeader { get; }
        string PreviousSubmissionsCodeColumnHeader { get; }
        string PreviousSubmissionsIssueColumnHeader { get; }
        /// <summary>
        /// Caption of the button that is available only on the first step; pressing it jumps
        /// straight to the previous submissions step.
        /// </summary>
        string ViewPreviousSubmissions { get; }
        string BackToReportAProblem { get; }
        string Close { get; }
        /// <summary>
        /// Done and Close label two buttons that run the same command, which saves pending changes
        /// before closing.
        /// </summary>
        string Done { get; }
        bool ShowIncludeNoahLogs { get; }
        string Application { get; }
        string Country { get; }
        string TargetAudience { get; }
        string Locale { get; }
        string ApplicationVersion { get; }
    }
}
