/*
 * A command that reads NFMI audio quality test results as block and error counts; CreateCommand
 * builds an IPiccoloCommand with the same response type.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiGetAudioQualityTestResultsV1Command : IIsSupportedCommand
    {
        Task<INfmiGetAudioQualityTestResultsV1Response> GetAudioQualityTestResultsAsync();
        IPiccoloCommand<INfmiGetAudioQualityTestResultsV1Response> CreateCommand();
    }
}
