namespace ProFit.RemoteProgramming.Data.Enums
{
    /// <summary>
    /// Password change failures; None marks success.
    /// </summary>
    public enum PasswordChangeError
    {
        None,
        InvalidCredentials,
        NewPasswordNotSecure,
        NewPasswordRecentlyUsed,
        CommunicationsError
    }
}
