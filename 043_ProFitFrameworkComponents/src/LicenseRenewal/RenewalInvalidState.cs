namespace ProFit.Framework.Components.LicenseRenewal
{
    /// <summary>
    /// Explicit values keep stored or transmitted codes stable if members are reordered.
    /// </summary>
    public enum RenewalInvalidState
    {
        Valid = 0,
        InvalidCode = 1,
        AccountDoesNotMatch = 2,
        Expired = 3,
        Error = 4,

        // 105 RenewalCode: the prompt's names (None is Valid; a missing account number takes the next number and never passes)
        None = Valid,
        InvalidAccountNumber = InvalidCode,
        BadAccountNumber = AccountDoesNotMatch,
        ExpiredRenewalCode = Expired,
        MissingAccountNumber = 5,
    }
}
