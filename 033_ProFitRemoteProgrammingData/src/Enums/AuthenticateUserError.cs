/*
 * Lists sign-in outcomes, with None as the default 0. The members after NoahMigrationCompleted are
 * aliases that share earlier values, so a switch can name each value only once, and ToString on a
 * shared value may return either name.
 */
namespace ProFit.RemoteProgramming.Data.Enums
{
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

        // 028, 023: the outcomes under the names the cloud provider and the authentication service give them
        NetworkProblem = Unknown,
        ChangePasswordRequired = PasswordChangeRequired,
        NoahEsMigrationRequired = NoahMigrationInProgressAdmin,
        MigratedUser = NoahMigrationCompleted,
        AccountNotVerified = UnverifiedAccount,
        EmailNotVerified = UnverifiedAccount,
        AccountLockOut = TooManyLoginAttempts,
    }
}
