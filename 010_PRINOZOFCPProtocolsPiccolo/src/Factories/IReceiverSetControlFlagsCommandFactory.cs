using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    /// <summary>
    /// Obsolete; masked write of receiver control flags.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.SetControlFlagsV1a instead.")]
    public interface IReceiverSetControlFlagsCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        /// <param name="setCommandFlagsToOne">Use true if the supplied control flags should be
        /// set to one regardless of their current value. Use false if the supplied control flags should
        /// clear the bits that are set in the supplied control flags and set all other bits to one.</param>
        IPiccoloCommand<INullResponse> CreateCommand(bool setCommandFlagsToOne, ReceiverControlFlags controlFlags);
    }
}
