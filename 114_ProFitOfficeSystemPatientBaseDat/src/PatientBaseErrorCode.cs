namespace ProFit.OfficeSystem.PatientBase.Data
{
    /// <summary>
    /// Error codes the PatientBase data code compares SQL Server errors with. The number of the attach
    /// without a log file is not known, so no attach error is taken for it.
    /// </summary>
    public enum PatientBaseErrorCode
    {
        AttachOperationFailedErrorNoLDF,
    }
}
