/*
 * Declares a factory for a parameterless receiver no-operation command whose response type is
 * INullResponse, so it carries no payload.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.NoOpV1 instead.")]
    public interface IReceiverNoOperationCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
