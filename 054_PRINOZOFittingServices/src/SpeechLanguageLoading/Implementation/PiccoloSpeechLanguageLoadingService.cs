using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading.Implementation
{
    /// <summary>
    ///     A service used to load Piccolo speech and language data into an instrument.
    /// </summary>
    public class PiccoloSpeechLanguageLoadingService : PostNapaSpeechLanguageLoadingService, IPiccoloSpeechLanguageLoadingService
    {
        /// <summary>
        ///     Flags whether the application is using a LiteHAC.
        /// </summary>
        private readonly bool _isApplicationUsingLiteHac;

        #region Public constructors

        /// <summary>
        ///     Creates a new instance of the <see cref="PiccoloSpeechLanguageLoadingService" /> class.
        /// </summary>
        /// <param name="speechLanguageLoadingParameterIdentifierProvider">
        ///     Provides speech/language loading parameter identifiers for the target firmware platform.
        /// </param>
        /// <param name="indicatorPhraseParameterIdentifierProvider">
        ///     Provides indicator phrase parameter identifiers for the target firmware platform.
        /// </param>
        /// <param name="logger">Used to log information about the service.</param>
        /// <param name="isApplicationUsingLiteHac"> Flags whether the application is using a LiteHAC.</param>
        public PiccoloSpeechLanguageLoadingService(ISpeechLanguageLoadingParameterIdentifierProvider speechLanguageLoadingParameterIdentifierProvider, IIndicatorPhraseParameterIdentifierProvider indicatorPhraseParameterIdentifierProvider, Logger logger, bool isApplicationUsingLiteHac = false)
            : base(speechLanguageLoadingParameterIdentifierProvider, indicatorPhraseParameterIdentifierProvider, logger)
        {
            _isApplicationUsingLiteHac = isApplicationUsingLiteHac;
        }

        #endregion

        /// <summary>
        ///     Determines whether specific voice phrases data on the instrument exists and is valid.
        /// </summary>
        /// <param name="voicePhrasesToValidate">The voice phrases to validate on the device for validity.</param>
        /// <returns>True if the voice phrases data is valid; otherwise, false.</returns>
        public async Task<bool> AreSpecificVoicePhrasesDataOnDeviceValidAsync(IReadOnlyCollection<VoicePhraseMasterName> voicePhrasesToValidate)
        {
            // A null collection throws here, before the empty check can treat it as valid.
            voicePhrasesToValidate.ThrowIfNull(nameof(voicePhrasesToValidate));

            // An empty request counts as valid without touching the device or checking the LiteHAC
            // flag.
            if (voicePhrasesToValidate.Count == 0)
            {
                return true;
            }

            // Only LiteHAC consumers may use this path. Other callers get an exception, but only
            // when they pass a non-empty list.
            if (!_isApplicationUsingLiteHac)
            {
                _logger.Warn($"{nameof(AreSpecificVoicePhrasesDataOnDeviceValidAsync)} is intended for use by consumers using a LiteHAC such as Engage, which can't support the full Indicators feature. Use {nameof(WriteVoiceIndicatorsPhrasesToDeviceAsync)} instead.");
                throw new InvalidOperationException($"{nameof(AreSpecificVoicePhrasesDataOnDeviceValidAsync)} is intended for use by consumers using a LiteHAC such as Engage, which can't support the full Indicators feature. Use {nameof(WriteVoiceIndicatorsPhrasesToDeviceAsync)} instead.");
            }

            // Validity is judged against the voice set currently on the device, so phrases from
            // another voice set count as invalid.
            var currentVoiceSetId = await GetCurrentVoiceSetIdAsync().ConfigureAwait(false);

            return await IndicatorPhraseService.CheckIfSpecificPhraseDataOnDeviceIsValidAsync(voicePhrasesToValidate, currentVoiceSetId).ConfigureAwait(false);
        }

        /// <summary>
        ///     Specifically writes voice indicators.
        /// </summary>
        /// <param name="voicePhrasesToWrite">The voice phrases to write.</param>
        public async Task WriteSpecificIndicatorPhrasesToDeviceAsync(IReadOnlyCollection<VoicePhraseMasterName> voicePhrasesToWrite)
        {
            voicePhrasesToWrite.ThrowIfNull(nameof(voicePhrasesToWrite));

            // An empty request returns without any device access and without checking the LiteHAC
            // flag.
            if (voicePhrasesToWrite.Count == 0)
            {
                return;
            }

            // Same restriction as the validity check. Non-LiteHAC callers with a non-empty list
            // are rejected before anything is written.
            if (!_isApplicationUsingLiteHac)
            {
                _logger.Warn($"{nameof(AreSpecificVoicePhrasesDataOnDeviceValidAsync)} is intended for use by consumers using a LiteHAC such as Engage, which can't support the full Indicators feature. Use {nameof(WriteVoiceIndicatorsPhrasesToDeviceAsync)} instead.");
                throw new InvalidOperationException($"{nameof(AreSpecificVoicePhrasesDataOnDeviceValidAsync)} is intended for use by consumers using a LiteHAC such as Engage, which can't support the full Indicators feature. Use {nameof(WriteVoiceIndicatorsPhrasesToDeviceAsync)} instead.");
            }

            // Phrases are written for the voice set currently on the device, so the write matches
            // what the validity check compares against.
            var currentVoiceSetId = await GetCurrentVoiceSetIdAsync().ConfigureAwait(false);

            await IndicatorPhraseService.UpdateSpecificIndicatorPhrasesAsync(voicePhrasesToWrite, currentVoiceSetId).ConfigureAwait(false);
        }

        /// <summary>
        ///     Method to retrieve value of push button parameters for manual alerts.
        /// </summary>
        /// <param name="isTurnedOn">Alert on state.</param>
        /// <returns>Parameter value for push button parameters map.</returns>
        protected override object GetPushButtonParameterValueForManualAlert(bool isTurnedOn)
        {
            // The returned strings are Piccolo values for the push-button feature map. The off
            // state maps to a no-op action rather than to null.
            if (!isTurnedOn)
            {
                return "DoNothing";
            }

            return "TriggerManualAlert";
        }
    }
}
