using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading
{
    /// <summary>
    ///     Provides simplified methods for loading speech/language data using the Piccolo speech/language loading service.
    /// </summary>
    public static class PiccoloSpeechLanguageLoadingServiceExtensions
    {
        /// <summary>
        ///     Checks the integrity of specific indicator phrases and loads them into the instrument if verification fails.
        /// </summary>
        /// <param name="service">
        ///     The Piccolo speech/language loading service instance whose public functionality this method is extending.
        /// </param>
        /// <param name="voicePhrasesToWrite">
        ///     Specifies the voice phrases to verify and write to the instrument, if necessary.
        /// </param>
        /// <returns>
        ///     True if phrases needed be to written due to being invalid.  False if the phrases were already valid on the
        ///     device so no writing took place.
        /// </returns>
        public static async Task<bool> WriteSpecificIndicatorPhrasesToDeviceIfNotPresentAsync(this IPiccoloSpeechLanguageLoadingService service, IReadOnlyCollection<VoicePhraseMasterName> voicePhrasesToWrite)
        {
            // The check runs first so that phrases already valid on the device are not written
            // again. An empty collection counts as valid, so nothing is written and the method
            // returns false.
            if (!(await service.AreSpecificVoicePhrasesDataOnDeviceValidAsync(voicePhrasesToWrite).ConfigureAwait(false)))
            {
                // Any exception from the write propagates to the caller rather than turning into a
                // false result.
                await service.WriteSpecificIndicatorPhrasesToDeviceAsync(voicePhrasesToWrite).ConfigureAwait(false);
                // True means a write was attempted and completed without throwing. The device is
                // not checked again afterwards.
                return true;
            }

            return false;
        }
    }
}
