namespace ProFit.RemoteProgramming.Enums
{
    public enum CloudChangePasswordResult
    {
        PasswordChangeAttemptSuccessful,
        InvalidCredentials,
        NewPasswordNotSecure,
        NewPasswordRecentlyUsed,
        UnexpectedError,

        // 105 (cloud change-password form): results its messages name that the service does not give
        IncorrectPasswordWithCount,
        LockedOut
    }
}
