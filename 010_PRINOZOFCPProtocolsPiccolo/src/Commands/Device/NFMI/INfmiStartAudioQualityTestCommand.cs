/*
 * Contract for starting an NFMI audio quality test over numberOfAudioBlocks blocks. Results are
 * read with INfmiGetAudioQualityTestResultsCommand.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.StartAudioQualityTestV1 instead.")]
    public interface INfmiStartAudioQualityTestCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task StartAudioQualityTestAsync(int numberOfAudioBlocks);
    }
}
