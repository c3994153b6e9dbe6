/*
 * The four pages of the dialog; the view model's State setter chooses which buttons are offered on
 * each.
 */
namespace ProFit.Framework.UnhandledExceptions
{
    public enum ReportAProblemState
    {
        ExperiencingAnIssue,
        LogFilesSent,
        ThankYou,
        PreviousSubmissions,
    }
}
