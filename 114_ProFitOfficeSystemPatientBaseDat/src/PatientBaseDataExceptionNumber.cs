namespace ProFit.OfficeSystem.PatientBase.Data
{
    /// <summary>
    /// The error numbers of <see cref="PatientBaseDataException"/> that callers tell apart (the
    /// database's procedures raise them above 65000). DatabaseMarkedForDeletion is 65007, the number
    /// the PatientBase API handles the same way; no line of this source gives DeactivatedUser's
    /// number, so it takes the next one.
    /// </summary>
    public enum PatientBaseDataExceptionNumber
    {
        DatabaseMarkedForDeletion = 65007,
        DeactivatedUser = 65008,
    }
}
