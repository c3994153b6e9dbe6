/*
 * Three outcomes numbered 0 to 2, with Default as the zero value.
 */
namespace ProFit.Controls.CustomMessageCore
{
    public enum TimeoutResult
    {
        Default = 0,
        Cancel,
        Timeout
    }
}
