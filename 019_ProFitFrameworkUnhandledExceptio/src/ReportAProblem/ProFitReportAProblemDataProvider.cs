/*
 * Supplies the report-a-problem screens with their texts and with the metadata sent on upload.
 * Each text property calls GetString with a fixed key on every read, so nothing is cached here.
 * Country, target audience, locale and whether to show the log-inclusion option are fixed by the
 * constructor. The archive file name and the application name are constants, and the version comes
 * from the shared version provider on each read.
 */
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using static ProFit.Framework.Components.UITranslator;

namespace ProFit.Framework.UnhandledExceptions.ReportAProblem;

public class ProFitReportAProblemDataProvider : IReportAProblemDataProvider
{
    /// <summary>
    /// Values are stored as given, without checks, and the issue step passes country and locale to
    /// the upload service.
    /// </summary>
    public ProFitReportAProblemDataProvider(string country, string targetAudience, string locale, bool showIncludeNoahLogs)
    {
        Country = country;
        TargetAudience = targetAudience;
        Locale = locale;
        ShowIncludeNoahLogs = showIncludeNoahLogs;    
    }

    // Experiencing An Issue
    public string ExperiencingAnIssueSubHeader => GetString(ProFitStringKeys.sts_ReportAProblem_ExperiencingAnIssue_SubHeader);

    public string ExperiencingAnIssueMessage => GetString(ProFitStringKeys.sts_ReportAProblem_ExperiencingAnIssue_Message);
    
    public string Description => GetString(ProFitStringKeys.sts_ReportAProblem_ProblemDescriptionLabel);

    public string OptionalGhostText => GetString(ProFitStringKeys.sts_ReportAProblem_ProblemDescriptionGhostText);
    
    public string ContactName => GetString(ProFitStringKeys.sts_ReportAProblem_ContactName);

    public string EmailOrPhoneNumber => GetString(ProFitStringKeys.sts_ReportAProblem_EmailOrPhoneNumber);
    
    public string AccountNumber => GetString(ProFitStringKeys.sts_ReportAProblem_AccountNumber);
    
    public string ContactMe => GetString(ProFitStringKeys.sts_ReportAProblem_ContactMe);

    /// <summary>
    /// Also used as the validation message for an empty contact field when the user asks to be
    /// contacted.
    /// </summary>
    public string ContactMeInfoTooltip => GetString(ProFitStringKeys.sts_ReportAProblem_ContactMeInfoTooltip);
    
    public string Required => GetString(ProFitStringKeys.sts_ReportAProblem_Required);

    public string IncludeNoahLogs => GetString(ProFitStringKeys.sts_ReportAProblem_IncludeNoahLogs);

    public string IncludeNoahLogsInfoTooltip => GetString(ProFitStringKeys.sts_ReportAProblem_IncludeNoahLogsInfoTooltip);
    
    public string IncludeDiagnosticData => GetString(ProFitStringKeys.sts_ReportAProblem_IncludeDiagnosticData);

    public string IncludeDiagnosticDataInfoTooltip => GetString(ProFitStringKeys.sts_ReportAProblem_IncludeDiagnosticDataInfoTooltip);
    
    public string LogFile => GetString(ProFitStringKeys.sts_ReportAProblem_LogFile);
    
    /// <summary>
    /// Name of the archive both in the log files directory and on the desktop. It is passed to the
    /// zip helper and inserted into the save confirmations.
    /// </summary>
    public string ZipFileName => "ProFitLogs.z_p";

    public string SendLogFiles => GetString(ProFitStringKeys.sts_ReportAProblem_SendLogFiles);

    /// <summary>
    /// Format that expects the support email address as its argument.
    /// </summary>
    public string SendLogFilesErrorMessageFormat => GetString(ProFitStringKeys.sts_ReportAProblem_SendLogFilesError);

    public string SaveToDesktop => GetString(ProFitStringKeys.sts_ReportAProblem_SaveToDesktop);

    /// <summary>
    /// Used as the header of the send-failure box as well as both save confirmations.
    /// </summary>
    public string SaveToDesktopConfirmationHeader => GetString(ProFitStringKeys.sts_ReportAProblem_SaveToDesktopConfirmationHeader);
    
    /// <summary>
    /// Format that expects the zip file name as its argument.
    /// </summary>
    public string SaveToDesktopConfirmationMessageFormat => GetString(ProFitStringKeys.sts_ReportAProblem_SaveToDesktopConfirmationMessageFormat);

    public string SaveToDesktopFailedMessage => GetString(ProFitStringKeys.sts_ReportAProblem_SaveToDesktopFailedMessage);

    /// <summary>
    /// Caption for the single button of each message box that the issue step shows.
    /// </summary>
    public string OK => GetString(ProFitStringKeys.sts_ReportAProblem_OK);

    public string SaveToDesktopAndClear => GetString(ProFitStringKeys.sts_ReportAProblem_SaveToDesktopAndClear);
    /// <summary>
    /// Format that expects the zip file name and is shown only when both the save and the clear
    /// succeed.
    /// </summary>
    public string SaveToDesktopAndClearConfirmationMessageFormat => GetString(ProFitStringKeys.sts_ReportAProblem_SaveToDesktopAndClearConfirmationMessageFormat);
    /// <summary>
    /// Shown when either the save or the clearing of the log files fails.
    /// </summary>
    public string SaveToDesktopAndClearFailedMessage => GetString(ProFitStringKeys.sts_ReportAProblem_SaveToDesktopAndClearFailedMessage);
    
    // Thank You
    public string ThankYouSubHeader => GetString(ProFitStringKeys.sts_ReportAProblem_ThankYou_SubHeader);
    /// <summary>
    /// Text for the step shown after a successful upload.
    /// </summary>
    public string LogFilesSentMessage => GetString(ProFitStringKeys.sts_ReportAProblem_ThankYou_LogFilesSentMessage);

    // Previous Submissions
    public string PreviousSubmissionsSubHeader => GetString(ProFitStringKeys.sts_ReportAProblem_PreviousSubmissions_SubHeader);
    
    public string PreviousSubmissionsMessage => GetString(ProFitStringKeys.sts_ReportAProblem_PreviousSubmissions_Message);

    public string PreviousSubmissionsTableHeader => GetString(ProFitStringKeys.sts_ReportAProblem_PreviousSubmissions_Table_Header);

    public string PreviousSubmissionsDateTimeColumnHeader => GetString(ProFitStringKeys.sts_ReportAProblem_PreviousSubmissions_Table_DateTimeColumnHeader);

    public string PreviousSubmissionsCodeColumnHeader => GetString(ProFitStringKeys.sts_ReportAProblem_PreviousSubmissions_Table_CodeColumnHeader);

    public string PreviousSubmissionsIssueColumnHeader => GetString(ProFitStringKeys.sts_ReportAProblem_PreviousSubmissions_Table_IssueColumnHeader);

    public string ViewPreviousSubmissions => GetString(ProFitStringKeys.sts_ViewPreviousSubmissions);

    // View Previous Submissions
    public string BackToReportAProblem => GetString(ProFitStringKeys.sts_ViewPreviousSubmissions_BackToReportAProblem);

    // Navigation Bar
    public string Close => GetString(ProFitStringKeys.sts_ReportAProblem_CloseButton);

    public string Done => GetString(ProFitStringKeys.sts_ReportAProblem_DoneButton);

    // Fitting Log Files Service
    public bool ShowIncludeNoahLogs { get;  }
    
    /// <summary>
    /// Fixed application name sent with each upload.
    /// </summary>
    public string Application => "Pro Fit";

    public string Country { get; }
    
    public string TargetAudience { get; }

    public string Locale { get; }

    /// <summary>
    /// Read from the version provider singleton on each access.
    /// </summary>
    public string ApplicationVersion => VersionNumberProvider.Instance.ProFitBuildVersion;
}
