/*
 * Implements the dialog's data provider for this application. Each expression-bodied property runs
 * its body on every read, so translated strings and the target audience, locale and version
 * reflect their sources at the moment of access. Most members look up a translation key through
 * UITranslator. ZipFileName and Application are fixed literals, and Country is whatever the caller
 * supplies. Any consumer that copies a value once, as the view model does with its button
 * captions, keeps that snapshot.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFitStringEnums;

namespace ProFit.Framework.UnhandledExceptions
{
    public class ProFitReportAProblemDataProvider : IReportAProblemDataProvider
    {
        /// <summary>
        /// Stores the country without checking it; it is passed unchanged to the log upload.
        /// </summary>
        public ProFitReportAProblemDataProvider(string country)
        {
            Country = country;
        }

        public string ExperiencingAnIssueSubHeader => UITranslator.GetString(ProFitStringKeys.ReportAProblem_ExperiencingAnIssue_Label);

        public string ExperiencingAnIssueMessage => UITranslator.GetString(ProFitStringKeys.ReportAProblem_ExperiencingAnIssue_Description);

        /// <summary>
        /// Reads the zip-file-name translation key, but this is display text only; the archive is
        /// written and read under ZipFileName.
        /// </summary>
        public string LogFile => UITranslator.GetString(ProFitStringKeys.ReportAProblem_ZipFile_Name);

        /// <summary>
        /// Fixed archive name; the zip, upload and desktop copy all resolve paths from this exact
        /// string.
        /// </summary>
        public string ZipFileName => "ProFitLogs.z_p";

        public string SendLogFiles => UITranslator.GetString(ProFitStringKeys.ReportAProblem_SendLogFiles_Button);

        /// <summary>
        /// Template with one placeholder, which the view model fills with the support email
        /// address.
        /// </summary>
        public string SendLogFilesErrorMessageFormat => UITranslator.GetString(ProFitStringKeys.ReportAProblem_SendLogFiles_ErrorMessage);

        public string SaveToDesktop => UITranslator.GetString(ProFitStringKeys.ReportAProblem_SaveToDesktop_Button);

        public string SaveToDesktopConfirmationHeader => UITranslator.GetString(ProFitStringKeys.ReportAProblem_SaveToDesktop_Confirmation_Header);

        /// <summary>
        /// Template filled with ZipFileName when a desktop save succeeds.
        /// </summary>
        public string SaveToDesktopConfirmationMessageFormat => UITranslator.GetString(ProFitStringKeys.ReportAProblem_SaveToDesktop_Confirmation_Message);

        public string SaveToDesktopFailedMessage => UITranslator.GetString(ProFitStringKeys.ReportAProblem_SaveToDesktop_Failed_Message);

        /// <summary>
        /// Reuses a translation key shared with the file menu instead of a dialog-specific one.
        /// </summary>
        public string OK => UITranslator.GetString(ProFitStringKeys.File_Menu_OK_Button);

        public string SaveToDesktopAndClear => UITranslator.GetString(ProFitStringKeys.ReportAProblem_SaveToDesktopAndClear_Button);

        /// <summary>
        /// Template filled with ZipFileName after both the save and the clear succeed.
        /// </summary>
        public string SaveToDesktopAndClearConfirmationMessageFormat => UITranslator.GetString(ProFitStringKeys.ReportAProblem_SaveToDesktopAndClear_Confirmation_Message);

        public string SaveToDesktopAndClearFailedMessage => UITranslator.GetString(ProFitStringKeys.ReportAProblem_SaveToDesktopAndClear_Failed_Message);

        public string LogFilesSentMessage => UITranslator.GetString(ProFitStringKeys.ReportAProblem_LogFilesSent_DetailedDescription);

        public string LogFilesSentOptionalMessage => UITranslator.GetString(ProFitStringKeys.ReportAProblem_LogFilesSent_Optional);

        public string LogFilesSentDescription => UITranslator.GetString(ProFitStringKeys.ReportAProblem_LogFilesSent_Description);

        public string LogFilesSentOptionalGhostText => UITranslator.GetString(ProFitStringKeys.ReportAProblem_LogFilesSent_OptionalGhostText);

        public string LogFilesSentContactName => UITranslator.GetString(ProFitStringKeys.ReportAProblem_LogFilesSent_ContactName);

        public string LogFilesSentEmailOrPhoneNumber => UITranslator.GetString(ProFitStringKeys.ReportAProblem_LogFilesSent_EmailOrPhoneNumber);

        public string LogFilesSentAccountNumber => UITranslator.GetString(ProFitStringKeys.ReportAProblem_LogFilesSent_AccountNumber);

        public string Submit => UITranslator.GetString(ProFitStringKeys.ReportAProblem_LogFilesSent_Submit_Button);

        public string SubmitErrorMessage => UITranslator.GetString(ProFitStringKeys.ReportAProblem_Submit_ErrorMessage);

        public string ThankYouSubHeader => UITranslator.GetString(ProFitStringKeys.ReportAProblem_LogFilesSent_ThankYouHeading);

        public string ThankYouMessage => UITranslator.GetString(ProFitStringKeys.ReportAProblem_LogFilesSent_ThankYouMessage);

        public string PreviousSubmissionsSubHeader => UITranslator.GetString(ProFitStringKeys.ReportAProblem_PreviousSubmissionsHeading);

        public string PreviousSubmissionsMessage => UITranslator.GetString(ProFitStringKeys.ReportAProblem_PreviousSubmissionsMessage);

        public string PreviousSubmissionsTableHeader => UITranslator.GetString(ProFitStringKeys.ReportAProblem_PreviousSubmissions_TableHeader);

        public string PreviousSubmissionsDateTimeColumnHeader => UITranslator.GetString(ProFitStringKeys.ReportAProblem_PreviousSubmissions_DateTimeColumnHeader);

        public string PreviousSubmissionsCodeColumnHeader => UITranslator.GetString(ProFitStringKeys.ReportAProblem_PreviousSubmissions_CodeColumnHeader);

        public string PreviousSubmissionsIssueColumnHeader => UITranslator.GetString(ProFitStringKeys.ReportAProblem_PreviousSubmissions_IssueColumnHeader);

        public string ViewPreviousSubmissions => UITranslator.GetString(ProFitStringKeys.ReportAProblem_PreviousSubmissions_Button);

        public string BackToReportAProblem => UITranslator.GetString(ProFitStringKeys.ReportAProblem_PreviousSubmissions_Back_Button);

        /// <summary>
        /// Also taken from a shared file-menu key.
        /// </summary>
        public string Close => UITranslator.GetString(ProFitStringKeys.File_Menu_Close_Button);

        public string Done => UITranslator.GetString(ProFitStringKeys.ReportAProblem_PreviousSubmissions_Done_Button);

        /// <summary>
        /// Fixed, untranslated application name sent as the application field of each upload.
        /// </summary>
        public string Application => "Pro Fit";

        /// <summary>
        /// Set by the constructor; being init-only, it can also be overridden in an object
        /// initializer but not changed afterwards.
        /// </summary>
        public string Country { get; init; }

        /// <summary>
        /// Read live from the translation context on every access, so a later context change
        /// affects the next upload.
        /// </summary>
        public string TargetAudience => TranslationContext.CurrentTargetAudience;

        public string Locale => TranslationContext.CurrentLocale;

        /// <summary>
        /// Build version from the shared version provider singleton, sent with each upload.
        /// </summary>
        public string ApplicationVersion => VersionNumberProvider.Instance.ProFitBuildVersion;
    }
}
