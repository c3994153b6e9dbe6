/*
 * Names reasons a renewal code is invalid; None comes last, so the default is InvalidCode.
 */
namespace ProFit.Application.GlobalViews.RenewalCode
{
    public enum InvalidState
    {
        InvalidCode,
        AccountDoesNotMatch,
        Expired,
        None
    }
}
