/*
 * Contract for fetching NFMI audio quality test results. It pairs with
 * INfmiStartAudioQualityTestCommand, which starts that test.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.NFMI
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.GetAudioQualityTestResultsV1 instead.")]
    public interface INfmiGetAudioQualityTestResultsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<AudioQualityTestResults> GetAudioQualityTestResultsAsync();
    }
}
