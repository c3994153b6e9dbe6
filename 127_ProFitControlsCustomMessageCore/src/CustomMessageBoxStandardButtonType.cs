/*
 * Standard button kinds, where Ok is zero and every other kind is a distinct bit.
 */
namespace ProFit.Controls.CustomMessageCore
{
    public enum CustomMessageBoxStandardButtonType
    {
        Ok = 0,
        Cancel = 1,
        Yes = 2,
        No = 4,
        Abort = 8,
        Retry = 16,
        Ignore = 32,
    }
}
