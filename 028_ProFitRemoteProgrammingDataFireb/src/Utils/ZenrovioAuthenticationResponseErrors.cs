using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.RemoteProgramming.Data.Firebase.Utils
{
    /// <summary>
    /// Enumeration object for indicating the kind of error that occurred during Zenrovio REST API authentication call.
    /// </summary>
    public class ZenrovioAuthenticationResponseErrors : StringEnumerationBase
    {
        /// <summary>
        /// Default constructor for the <c>ZenrovioAuthenticationResponseErrors</c> object.
        /// </summary>
        public ZenrovioAuthenticationResponseErrors()
        {
        }

        /// <summary>
        /// String constructor for the <c>ZenrovioAuthenticationResponseErrors</c> object.
        /// </summary>
        /// <param name="category">The string equivalent for the category.</param>
        public ZenrovioAuthenticationResponseErrors(string category) : base(category)
        {
        }

        /// <summary>
        /// The login credentials provided were incorrect.
        /// </summary>
        public static ZenrovioAuthenticationResponseErrors InvalidCredentials =
            new ZenrovioAuthenticationResponseErrors("invalid_credentials");

        /// <summary>
        /// The password has expired and needs to be changed.
        /// </summary>
        public static ZenrovioAuthenticationResponseErrors PasswordExpired =
            new ZenrovioAuthenticationResponseErrors("password_expired");

        /// <summary>
        /// Changes to the password validation rules have been applied and the users password does not
        /// meet the new validation rules.
        /// </summary>
        public static ZenrovioAuthenticationResponseErrors ResetPasswordRequired =
            new ZenrovioAuthenticationResponseErrors("reset_password_required");

        /// <summary>
        /// Indicates that a noah hearing instruments migration for the user is currently in progress.
        /// </summary>
        public static ZenrovioAuthenticationResponseErrors NoahMigrationInProgress =
            new ZenrovioAuthenticationResponseErrors("noah_migration_in_progress");

        /// <summary>
        /// Indicates that the user account exists on only on different organization and cannot access connections
        /// from multiple organizations.
        /// </summary>
        public static ZenrovioAuthenticationResponseErrors HimsaUserInAnotherOrg =
            new ZenrovioAuthenticationResponseErrors("himsa_sso_user_belongs_to_different_organization");

        /// <summary>
        /// Indicates that the user account has been migrated.
        /// </summary>
        public static ZenrovioAuthenticationResponseErrors NoahMigratedUser =
            new ZenrovioAuthenticationResponseErrors("noah_migrated_user");

        /// <summary>
        /// Indicates that the user account is an AuD user that exists on a HiMSA account and that they need to
        /// communicate with an administrator for access to NOAH Pro or NOAH ES
        /// </summary>
        public static ZenrovioAuthenticationResponseErrors HimsaAdminRequired =
            new ZenrovioAuthenticationResponseErrors("himsa_admin_required");

        /// <summary>
        /// Indicates that the user account has not confirmed their email address and can not login until they have.
        /// </summary>
        public static ZenrovioAuthenticationResponseErrors EmailNotConfirmed =
            new ZenrovioAuthenticationResponseErrors("email_not_confirmed");

        /// <summary>
        /// Indicates that the user account is currently locked due to too many unsuccessful login requests and can no
        /// longer become authenticated.
        /// </summary>
        public static ZenrovioAuthenticationResponseErrors AccountLockout =
            new ZenrovioAuthenticationResponseErrors("account_lockout");
    }
}
