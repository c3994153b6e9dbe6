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

        // 023/028 (h042): the names the sign-in service and the Firebase provider use
        InvalidPassword = InvalidCredentials,
        PasswordNotSecure = NewPasswordNotSecure,
        PasswordPreviouslyUsed = NewPasswordRecentlyUsed,
        PasswordPreviouslyUsedError = NewPasswordRecentlyUsed,
        PasswordChangNetworkFailure = CommunicationsError,
    }
}
