namespace ProFit.RemoteProgramming.Data.Enums
{
    /// <summary>
    /// Sign-in failure reasons; None marks success.
    /// </summary>
    public enum AuthenticateUserError
    {
        None,
        InvalidCredentials,
        TooManyLoginAttempts,
        PasswordExpired,
        UnverifiedAccount,
        PasswordChangeRequired,
        Unknown,
        NoahMigrationInProgress,
        NoahMigrationInProgressAdmin,
        NoahMigrationCompleted,
    }
}
