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

        // 023/028 (h042): the names the sign-in service and the Firebase provider use (a lockout read as too many attempts, a migrated user as a completed migration; the network problem and the required NoahES migration next after the highest)
        EmailNotVerified = UnverifiedAccount,
        AccountNotVerified = UnverifiedAccount,
        ChangePasswordRequired = PasswordChangeRequired,
        AccountLockOut = TooManyLoginAttempts,
        MigratedUser = NoahMigrationCompleted,
        NetworkProblem = 10,
        NoahEsMigrationRequired = 11,
    }
}
