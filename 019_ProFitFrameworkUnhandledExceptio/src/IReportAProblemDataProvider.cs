/*
 * Supplies every caption, message and label the report-a-problem dialog shows, plus the metadata
 * sent along with an uploaded log archive. The view model reads it both for display text and for
 * file handling: ZipFileName is joined to the log files directory and to the desktop to build the
 * archive paths. Members ending in "Format" are used as string.Format templates.
 * SendLogFilesErrorMessageFormat takes the support email, and the two save-to-desktop confirmation
 * formats take ZipFileName. Application, Country, TargetAudience, Locale and ApplicationVersion
 * travel with each upload.
 */
namespace ProFit.Framework.UnhandledExceptions
{
    public interface IReportAProblemDataProvider
    {
        string ExperiencingAnIssueSubHeader { get; }

        string ExperiencingAnIssueMessage { get; }

        /// <summary>
        /// Display text for the log file, separate from ZipFileName, which is the real file name
        /// used on disk.
        /// </summary>
        string LogFile { get; }

        /// <summary>
        /// Used both as the argument to the zip helper and as the last segment of the log-directory
        /// and desktop paths, so it must be a bare file name.
        /// </summary>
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

        string LogFilesSentMessage { get; }

        string LogFilesSentOptionalMessage { get; }

        string LogFilesSentDescription { get; }

        string LogFilesSentOptionalGhostText { get; }

        string LogFilesSentContactName { get; }

        string LogFilesSentEmailOrPhoneNumber { get; }

        string LogFilesSentAccountNumber { get; }

        string Submit { get; }

        string SubmitErrorMessage { get; }

        string ThankYouSubHeader { get; }

        string ThankYouMessage { get; }

        string PreviousSubmissionsSubHeader { get; }

        string PreviousSubmissionsMessage { get; }

        string PreviousSubmissionsTableHeader { get; }

        string PreviousSubmissionsDateTimeColumnHeader { get; }

        string PreviousSubmissionsCodeColumnHeader { get; }

        string PreviousSubmissionsIssueColumnHeader { get; }

        string ViewPreviousSubmissions { get; }

        string BackToReportAProblem { get; }

        string Close { get; }

        string Done { get; }

        string Application { get; }

        string Country { get; }

        string TargetAudience { get; }

        string Locale { get; }

        string ApplicationVersion { get; }
    }
}
