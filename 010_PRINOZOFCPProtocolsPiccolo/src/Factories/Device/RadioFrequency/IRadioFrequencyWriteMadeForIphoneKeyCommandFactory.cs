/*
 * Declares how to get a Piccolo command that sends one key segment at an offset. Its response is
 * typed as INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency
{
    public interface IRadioFrequencyWriteMadeForIphoneKeyCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Together, offset and keySegmentData let a key be sent in pieces. The flag chooses which
        /// key receives the segment.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(bool isPrivateKey, int offset, IReadOnlyList<byte> keySegmentData);
    }
}
