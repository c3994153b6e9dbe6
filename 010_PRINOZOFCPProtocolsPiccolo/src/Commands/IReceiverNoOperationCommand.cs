/*
 * Command contract for the receiver no-operation command; no arguments and no result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.NoOpV1 instead.")]
    public interface IReceiverNoOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RunReceiverNoOperationCommandAsync();
    }
}
