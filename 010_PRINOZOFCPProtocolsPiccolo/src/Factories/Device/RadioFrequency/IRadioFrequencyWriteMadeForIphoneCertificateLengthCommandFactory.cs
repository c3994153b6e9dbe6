/*
 * Declares how to get a Piccolo command built from a certificate length in an int. Its response is
 * typed as INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency
{
    public interface IRadioFrequencyWriteMadeForIphoneCertificateLengthCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The contract sets no range on certificateLength, so checks on its value are left to the
        /// implementation.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(int certificateLength);
    }
}
