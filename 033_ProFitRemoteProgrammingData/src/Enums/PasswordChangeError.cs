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
        CommunicationsError,

        // 028, 023: the outcomes under the names the cloud provider and the authentication service give them
        PasswordChangNetworkFailure = CommunicationsError,
        InvalidPassword = InvalidCredentials,
        PasswordNotSecure = NewPasswordNotSecure,
        PasswordPreviouslyUsed = NewPasswordRecentlyUsed,
        PasswordPreviouslyUsedError = NewPasswordRecentlyUsed
    }
}
