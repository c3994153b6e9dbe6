/*
 * Contract for verifying a stored key. verifyPrivateKey chooses which key, and the bool result
 * reports the outcome.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    public interface IRadioFrequencyVerifyMadeForIPhoneKeyCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<bool> VerifyMadeForIPhoneKeyAsync(bool verifyPrivateKey);
    }
}
