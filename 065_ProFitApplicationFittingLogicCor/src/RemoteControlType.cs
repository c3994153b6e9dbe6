/*
 * Remote control tiers, with None as the zero default value.
 */
namespace ProFit.Application.FittingLogicCore
{
    public enum RemoteControlType
    {
        None,
        Advanced,
        Intermediate,
        Basic,
        CPED
    }
}
