/*
 * Exposes a single read-only flag, IsNewReceiverIdAvailable.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface INewReceiverIdAvailableStatus
    {
        bool IsNewReceiverIdAvailable { get; }
    }
}
