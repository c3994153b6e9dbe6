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
        Error = 4
    }
}
