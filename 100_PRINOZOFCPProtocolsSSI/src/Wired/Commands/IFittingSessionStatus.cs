/*
 * Reports the current FittingSessionType through a read-only property.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IFittingSessionStatus
    {
        FittingSessionType FittingSessionType { get; }
    }
}
