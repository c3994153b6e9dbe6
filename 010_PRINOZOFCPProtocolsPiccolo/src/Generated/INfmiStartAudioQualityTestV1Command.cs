/*
 * Starts an NFMI audio quality test for an unsigned block count and returns nothing;
 * INfmiGetAudioQualityTestResultsV1Command reads the blocks and errors.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiStartAudioQualityTestV1Command : IIsSupportedCommand
    {
        Task StartAudioQualityTestAsync(uint blocks);
        IPiccoloCommand<INullResponse> CreateCommand(uint blocks);
        
    }
}
