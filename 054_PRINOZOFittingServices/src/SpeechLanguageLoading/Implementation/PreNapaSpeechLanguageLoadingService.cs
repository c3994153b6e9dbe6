/*
 * Handles pre-napa speech language loading. It reports the device's current voice set through
 * IVoiceLanguageService, and when the base class requests a language, it builds a voice set from
 * that language's adjustment value and pushes it through the same service. The phrase list is
 * supplied lazily by the data provider, keyed by the speech set identifier. After any failure it
 * resets the adjustment to None.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.Indicators;
using ErroneousVoicePhraseGeneration = PRINOZO.Common.DataAccess.VoiceIndicatorLanguage.VoicePhraseGeneration;
using VoiceSet = PRINOZO.Common.DataAccess.VoiceIndicatorLanguage.VoiceSet;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading.Implementation
{
    /// <summary>
    /// This service handles indicator speech language changes for prenapa firmwares.
    /// </summary>
    public class PreNapaSpeechLanguageLoadingService : SpeechLanguageLoadingServiceBase
    {
        #region Fields

        [NeedsDependency]
        private readonly IVoiceLanguageService _voiceLanguageService;

        [NeedsDependency]
        private IVoiceLanguageDataProvider _partProvider;

        #endregion

        #region Constructors

        public PreNapaSpeechLanguageLoadingService(
            IIndicatorPhraseParameterIdentifierProvider indicatorPhraseParameterIdentifierProvider,
            Logger logger)
            : base(indicatorPhraseParameterIdentifierProvider, logger)
        {
        }

        #endregion

        #region Protected Methods

        protected override Task<int> GetCurrentVoiceSetIdAsync()
        {
            var voiceSet = _voiceLanguageService.GetCurrentVoiceSet();
            // With no current voice set it reports 0, which the base class compares against the
            // pending identifier.
            return Task.FromResult(voiceSet?.Identifier ?? 0);
        }

        protected override async Task DownloadSpeechLanguageAsync(IndicatorSpeechLanguage language)
        {
            IVoiceSet voiceLanguage;
            var succeeded = false;
            var languageName = language.Name;
            
            try
            {
                _speechLanguageDownloadListener.OnSpeechLanguageDownloadStarted();
                // The first value mapped to the language becomes the identifier. The cast throws
                // if that value is not a boxed int, and the catch below handles that.
                var speechSetIdentifier = (int) _indicatorsFeature.SpeechLanguageAdjustment.PositionMap[language].ParameterValues[0];

                // Update device and navigator
                voiceLanguage = new VoiceSet(
                    speechSetIdentifier,
                    language.Name,
                    () => _partProvider.GetVoicePhraseList(speechSetIdentifier),
                    null,
                    ErroneousVoicePhraseGeneration.UpdateVoiceSet);

                // Running on a pool thread means any exception from UpdateVoiceSet surfaces at
                // this await and lands in the catch.
                await Task.Run(() => _voiceLanguageService.UpdateVoiceSet(voiceLanguage)).ConfigureAwait(false);
                succeeded = true;
            }
            catch (Exception e)
            {
                // Unable to update the indicator languages
                _logger.Error("Error downloading phrase data for speech language {0}, setting SpeechLanguageAdjustment to None".FormatInvariantCulture(languageName), e.UnwrapAggregateException());
                _indicatorsFeature.SpeechLanguageAdjustment.Position = IndicatorSpeechLanguage.None;
            }

            // This line is reached on both paths because the catch swallows every exception; the
            // listener gets true only when UpdateVoiceSet returned.
            _speechLanguageDownloadListener.OnSpeechLanguageDownloadComplete(succeeded);
        }

        #endregion
    }
}
