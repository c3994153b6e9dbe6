/*
 * Command contract that changes the receiver flags in controlFlags, with setCommandFlagsToOne
 * selecting the direction; no result is returned.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.SetControlFlagsV1a instead.")]
    public interface IReceiverSetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task SetControlFlagsAsync(bool setCommandFlagsToOne, ReceiverControlFlags controlFlags);
    }
}
