/*
 * Reports a password change in one of three forms: tokens on success, an error code, or the
 * not-secure error with the minimum length a new password needs. Every value is set only through
 * these constructors.
 */
using ProFit.RemoteProgramming.Data.Enums;

namespace ProFit.RemoteProgramming.Data.CloudResponses
{
    public class ChangePasswordForUserResponse
    {
        public ChangePasswordForUserResponse(string refreshToken, string accessToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            Error = PasswordChangeError.None;
        }

        /// <summary>
        /// Both tokens stay null on this path.
        /// </summary>
        public ChangePasswordForUserResponse(PasswordChangeError error)
        {
            Error = error;
        }

        /// <summary>
        /// Sets NewPasswordNotSecure itself; for example, minimumChars 8 gives
        /// PasswordMinimumLength 8.
        /// </summary>
        public ChangePasswordForUserResponse(int minimumChars)
        {
            Error = PasswordChangeError.NewPasswordNotSecure;
            PasswordMinimumLength = minimumChars;
        }

        public string RefreshToken { get; }
        public string AccessToken { get; }
        public int ExpiresIn { get; }
        public PasswordChangeError Error { get; }
        public int PasswordMinimumLength { get; }
    }
}
