using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    /// <summary>
    /// Obsolete; sets or clears radio control flags by mask.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.SetControlFlagsV2a instead.")]
    public interface IRadioFrequencySetControlFlagsCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        /// <param name="setCommandFlagsToOne">Use true if the supplied control flags should be set to
        /// one regardless of their current value. Use false if the supplied control flags should clear
        /// the bits that are set in the supplied control flags and set all other bits to one.</param>
        IPiccoloCommand<INullResponse> CreateCommand(bool setCommandFlagsToOne, RadioControlFlags controlFlags);
    }
}
