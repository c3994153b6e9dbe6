namespace ProFit.RemoteProgramming.Enums
{
    public enum CloudChangePasswordResult
    {
        PasswordChangeAttemptSuccessful,
        InvalidCredentials,
        NewPasswordNotSecure,
        NewPasswordRecentlyUsed,
        UnexpectedError
    }
}
