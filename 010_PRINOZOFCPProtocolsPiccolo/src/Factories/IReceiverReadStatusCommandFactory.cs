/*
 * Builds a parameterless receiver status read whose result is a byte-sized ReceiverStatusFlags
 * value. The factory also implements ICanDecodeResponse for that same flags type.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.GetStatusV1 instead.")]
    public interface IReceiverReadStatusCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit,
        ICanDecodeResponse<ReceiverStatusFlags>
    {
        IPiccoloCommand<ReceiverStatusFlags> CreateCommand();
    }
}
