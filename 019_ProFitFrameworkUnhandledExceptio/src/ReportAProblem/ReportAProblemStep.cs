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

        // 042 Commands/Directors: names the commands and directors use (the first step is the problem's details; the contact step takes the next number)
        SubmissionContactDetails = 3,
        ProblemDetails = ExperiencingAnIssue,
    }
}
