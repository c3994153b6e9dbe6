/*
 * Contract for starting an NFMI audio stream test.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StartAudioStreamTestV1 instead.")]
    public interface INfmiStartAudioStreamTestCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// All five settings travel in one call. No ranges are stated here for coilVoltage,
        /// carrierFrequencyMultiplier or id.
        /// </summary>
        Task StartAudioStreamTestAsync(
            int coilVoltage,
            int carrierFrequencyMultiplier,
            int id,
            bool isCreator,
            bool isBidirectionalStream);
    }
}
