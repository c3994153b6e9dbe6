namespace PRINOZO.Fitting.Services.SelfCheck
{
    /// <summary>
    /// The serialized state of a self-check service: baseline flags and the last diagnostic result.
    /// </summary>
    public interface ISelfCheckServiceEntity<TSelfCheckDiagnosticResult>
        where TSelfCheckDiagnosticResult : class, ISelfCheckDiagnosticResult, new()
    {
        bool IsBaselineAttempted { get; set; }

        bool IsBaselineCaptured { get; set; }

        TSelfCheckDiagnosticResult SelfCheckDiagnosticResult { get; set; }
    }
}
