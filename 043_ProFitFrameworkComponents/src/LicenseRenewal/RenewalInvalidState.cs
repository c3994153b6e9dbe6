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

        // 042 Dialogs/UserPreferences: the information tab's names (Unknown is its success state, Valid; a too-long term takes the next number and never passes)
        Unknown = Valid,
        RenewalCodeInvalid = InvalidCode,
        AccountNumberInvalid = AccountDoesNotMatch,
        TrialPeriodEnded = Expired,
        ExpirationDateCannotBeMoreThanTwoYears = 6,
    }
}
