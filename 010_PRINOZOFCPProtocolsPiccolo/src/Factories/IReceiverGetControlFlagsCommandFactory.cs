/*
 * Declares a factory for a parameterless command whose result is a ReceiverControlFlags. That is a
 * ushort flags enum, so several bits can be set in one value.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.GetControlFlagsV1a instead.")]
    public interface IReceiverGetControlFlagsCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<ReceiverControlFlags> CreateCommand();
    }
}
