/*
 * Declares a factory for a parameterless command whose typed result is the radio's current value
 * as a RadioControlFlags.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.GetControlFlagsV2a instead.")]
    public interface IRadioFrequencyGetControlFlagsCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<RadioControlFlags> CreateCommand();
    }
}
