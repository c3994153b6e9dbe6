/*
 * Declares how to get a Piccolo command that starts an audio stream test from three int settings
 * and two flags. Its response is typed as INullResponse.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.NFMI;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StartAudioStreamTestV1 instead.")]
    public interface INfmiStartAudioStreamTestCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The three leading ints share a type, so a swapped argument still compiles. Keep the
        /// order coil voltage, carrier frequency multiplier, id when calling.
        /// </summary>
        IPiccoloCommand<INullResponse> CreateCommand(int coilVoltage, int carrierFrequencyMultiplier,
            int id, bool isCreator, bool isBidirectionalStream);
    }
}
