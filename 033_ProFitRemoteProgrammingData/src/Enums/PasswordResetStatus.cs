/*
 * Three password reset outcomes; OK is 0, so it is also the default.
 */
namespace ProFit.RemoteProgramming.Data.Enums
{
    public enum PasswordResetStatus
    {
        OK,
        EmailNotFound,
        OtherError
    }
}
