/*
 * Command contract that reads the receiver status as ReceiverStatusFlags and also implements
 * ICanDecodeResponse for that same flags type.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.GetStatusV1 instead.")]
    public interface IReceiverReadStatusCommand : IHasCommandCode, IHasCapabilityBit, ICanDecodeResponse<ReceiverStatusFlags>
    {
        Task<ReceiverStatusFlags> ReadReceiverStatusAsync();
    }
}
