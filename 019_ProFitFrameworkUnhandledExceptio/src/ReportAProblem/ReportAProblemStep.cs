namespace ProFit.Framework.UnhandledExceptions.ReportAProblem
{
    /// <summary>
    /// The order matches the order of the dialog's step list, which sets the next-step sequence.
    /// </summary>
    public enum ReportAProblemStep
    {
        ExperiencingAnIssue,
        LogFilesSent,
        PreviousSubmissions,

        // 042's menu commands: the problem's details are the first step, the previous submissions' list the step
        // that Previous Problem Submissions opens (and titles).
        SubmissionContactDetails = PreviousSubmissions,
        ProblemDetails = ExperiencingAnIssue,
    }
}
