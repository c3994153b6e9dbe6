/*
 * Contract for writing a key in segments. Each call places keySegmentData at offset, and
 * isPrivateKey chooses the key.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency
{
    public interface IRadioFrequencyWriteMadeForIPhoneKeyCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task WriteMadeForIPhoneKey(
            bool isPrivateKey,
            int offset,
            IReadOnlyList<byte> keySegmentData);
    }
}
