namespace ProFit.Framework.UnhandledExceptions.ReportAProblem
{
    /// <summary>
    /// The order matches the order of the dialog's step list, which sets the next-step sequence.
    /// </summary>
    public enum ReportAProblemStep
    {
        ExperiencingAnIssue,
        LogFilesSent,
        PreviousSubmissions
    }
}
