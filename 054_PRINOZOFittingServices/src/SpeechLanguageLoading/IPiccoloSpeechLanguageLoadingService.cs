using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading
{
    /// <summary>
    /// The speech language loading service of Piccolo aids, which checks and writes single voice phrases.
    /// </summary>
    public interface IPiccoloSpeechLanguageLoadingService : ISpeechLanguageLoadingServiceWithPhraseValidation
    {
        Task<bool> AreSpecificVoicePhrasesDataOnDeviceValidAsync(IReadOnlyCollection<VoicePhraseMasterName> voicePhrasesToValidate);

        Task WriteSpecificIndicatorPhrasesToDeviceAsync(IReadOnlyCollection<VoicePhraseMasterName> voicePhrasesToWrite);
    }
}
