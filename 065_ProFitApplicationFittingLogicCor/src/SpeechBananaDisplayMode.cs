/*
 * Display unit choice where dbHL is zero, then dbSPL, and None comes last rather than first.
 */
namespace ProFit.Application.FittingLogicCore
{
    public enum SpeechBananaDisplayMode
    {
        dbHL,
        dbSPL,
        None
    }
}
