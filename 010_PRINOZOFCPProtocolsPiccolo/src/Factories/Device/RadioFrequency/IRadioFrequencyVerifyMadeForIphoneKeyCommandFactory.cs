/*
 * Declares how to get a Piccolo command whose response is typed as bool. The command is chosen by
 * whether the private key is meant.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency
{
    /// <summary>
    /// This interface carries no Obsolete attribute, so using it raises no compiler warning.
    /// </summary>
    public interface IRadioFrequencyVerifyMadeForIphoneKeyCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<bool> CreateCommand(bool isPrivateKey);
    }
}
