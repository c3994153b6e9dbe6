using System.Threading.Tasks;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading
{
    /// <summary>
    /// A speech language loading service that can check the phrase data already on the aid.
    /// </summary>
    public interface ISpeechLanguageLoadingServiceWithPhraseValidation : ISpeechLanguageLoadingService
    {
        Task<bool> IsVoicePhraseDataOnDeviceValidAsync();

        Task<bool> IsVoicePhraseDataValidForSpeechLanguageAsync(IndicatorSpeechLanguage language);
    }
}
