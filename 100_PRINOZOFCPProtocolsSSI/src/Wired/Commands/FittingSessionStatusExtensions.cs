/*
 * Treats a fitting session as active whenever the reported session type is anything other than
 * None.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public static class FittingSessionStatusExtensions
    {
        public static bool IsFittingSessionActive(this IFittingSessionStatus fittingSessionStatus)
        {
            return fittingSessionStatus.FittingSessionType != FittingSessionType.None;
        }
    }
}
