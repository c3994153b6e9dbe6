/*
 * Contract for writing a certificate length, given as an int, to the device in one call.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    public interface IRadioFrequencyWriteMadeForIPhoneCertificateLengthCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task WriteMadeForIPhoneCertificateLengthAsync(int certificateLength);
    }
}
