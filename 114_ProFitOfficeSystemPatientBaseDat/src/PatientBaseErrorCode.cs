namespace ProFit.OfficeSystem.PatientBase.Data
{
    /// <summary>
    /// Error codes the PatientBase data code compares SQL Server errors with. No file gives the number of
    /// the attach without a log file, so no attach error is taken for it.
    /// </summary>
    public enum PatientBaseErrorCode
    {
        AttachOperationFailedErrorNoLDF,
    }
}
