/*
 * Command contract that reads the receiver control flags, typed by ReceiverControlFlags from the
 * Receiver commands namespace.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.GetControlFlagsV1a instead.")]
    public interface IReceiverGetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<ReceiverControlFlags> GetControlFlagsAsync();
    }
}
