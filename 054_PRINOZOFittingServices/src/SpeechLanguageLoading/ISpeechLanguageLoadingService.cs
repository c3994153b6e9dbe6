using System.Threading.Tasks;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading
{
    /// <summary>
    /// Loads the voice indicator phrases of the selected speech language into the aid.
    /// </summary>
    public interface ISpeechLanguageLoadingService : IFittingService
    {
        Task WriteVoiceIndicatorsPhrasesToDeviceAsync();
    }
}
