using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.EmergencyManagement;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading.Implementation
{
    /// <summary>
    /// This service handles indicator speech language changes for napa (ssi) platform firmwares.
    /// It is not supported for prenapa firmwares, refer to PreNapaSpeechLanguageLoadingService.
    /// </summary>
    public class PostNapaSpeechLanguageLoadingService : SpeechLanguageLoadingServiceBase, ISpeechLanguageLoadingServiceWithPhraseValidation
    {
        #region Fields

        [NeedsDependency]
        private readonly IIndicatorPhraseService _indicatorPhraseService;

        [NeedsDependency(Required = false)]
        private readonly IEmergencyManagementFeature _emergencyManagementFeature;

        [NeedsDependency(Required = false)]
        private readonly IUserControlsFeature _userControlsFeature;

        [NeedsDependency(Required = false)]
        private readonly IDigitalParameterAccess _digitalParameterAccess;

        private readonly ISpeechLanguageLoadingParameterIdentifierProvider _speechLanguageLoadingParameterIdentifierProvider;

        #endregion

        #region Protected Properties

        protected IIndicatorPhraseService IndicatorPhraseService
        {
            get
            {
                return _indicatorPhraseService;
            }
        }

        #endregion

        #region Constructors

        public PostNapaSpeechLanguageLoadingService(
            ISpeechLanguageLoadingParameterIdentifierProvider speechLanguageLoadingParameterIdentifierProvider,
            IIndicatorPhraseParameterIdentifierProvider indicatorPhraseParameterIdentifierProvider,
            Logger logger)
            : base(indicatorPhraseParameterIdentifierProvider, logger)
        {
            _speechLanguageLoadingParameterIdentifierProvider = speechLanguageLoadingParameterIdentifierProvider.ThrowIfNull("speechLanguageLoadingParameterIdentifierProvider");
        }

        #endregion

        #region Protected Methods

        protected override async Task<int> GetCurrentVoiceSetIdAsync()
        {
            return await _indicatorPhraseService.GetCurrentVoiceSetIdAsync().ConfigureAwait(false);
        }

        protected IndicatorSpeechLanguage GetCurrentSpeechLanguage()
        {
            return _indicatorsFeature.SpeechLanguageAdjustment.Position;
        }

        protected override async Task DownloadSpeechLanguageAsync(IndicatorSpeechLanguage language)
        {
            var succeeded = false;

            try
            {
                _speechLanguageDownloadListener.OnSpeechLanguageDownloadStarted();

                // Write STRABO phrases to device if the phrase data is not valid
                // or if there are no available voice phrases for the availible language
                var phrasesValid = await IsVoicePhraseDataValidForSpeechLanguageAsync(language).ConfigureAwait(false);
                // The voice set id is read from the first parameter value mapped to the language,
                // so a language whose position has no parameter values makes First() throw and the
                // download falls back to None.
                int voiceSetId = GetVoiceSetFromSpeechLanguage(language);
                // Phrases are only rewritten when the device data does not match; when they are
                // valid, only the language selector is written and emergency features are left
                // alone.
                if (!phrasesValid)
                {
                    // Always disable voice language when writing STRABO phrases in case there are enable conflicts
                    var masterVoicePhrases = GetMasterPhrasesForPresets();

                    // Need to turn off fall management and reset manual alert before switching to STRABO phrases
                    await DisableFallDetectionAndManualAlertAsync().ConfigureAwait(false);

                    // Now disable voice language and write STRABO phrases
                    await SetNewVoiceLanguageAsync(0).ConfigureAwait(false);
                    ExtendCategorizedLogger.Debug(_logger, "Set voice language to none."); // can't use "sensitive" data here, since the current language isn't a sensitive value
                    // The last argument tells the phrase service whether emergency phrases are in
                    // play. It must match the flag used in
                    // IsVoicePhraseDataValidForSpeechLanguageAsync, or validation and writing
                    // would disagree.
                    await _indicatorPhraseService.UpdateIndicatorPhrasesAsync(masterVoicePhrases, voiceSetId, _emergencyManagementFeature != null).ConfigureAwait(false);
                }

                // Enable selected voice language
                await SetNewVoiceLanguageAsync(voiceSetId).ConfigureAwait(false);
                ExtendCategorizedLogger.Debug(_logger, "Set voice language to {0}.".FormatInvariantCulture(voiceSetId)); // can't use "sensitive" data here, since the current language isn't a sensitive value

                // Re-enable fall management and restore manual alert if needed
                await ReEnableFallDetectionAndManualAlertIfNeededAsync().ConfigureAwait(false);

                // Set only after every device write has finished, so any exception above reports
                // failure to the listener.
                succeeded = true;
            }
            catch (Exception e)
            {
                // Unable to update the indicator languages
                ExtendCategorizedLogger.Error(_logger, "Error downloading phrase data for speech language {0}, setting SpeechLanguageAdjustment to None".FormatInvariantCulture(language.Name), e.UnwrapAggregateException());

                // Don't recurse back into the adjustment just set it
                _indicatorsFeature.SpeechLanguageAdjustment.PositionMap[IndicatorSpeechLanguage.None].Enabled = true;
                // Assigning Position directly rather than going through the commit path avoids
                // starting another download for None. None is enabled first so the assignment is
                // accepted.
                _indicatorsFeature.SpeechLanguageAdjustment.Position = IndicatorSpeechLanguage.None;
            }
            finally
            {
                // The listener always receives a completion call, paired with the started call
                // above, even when the download failed.
                _speechLanguageDownloadListener.OnSpeechLanguageDownloadComplete(succeeded);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The voice set id is the first parameter value of the language's position. A language
        /// missing from the map throws here.
        /// </summary>
        private int GetVoiceSetFromSpeechLanguage(IndicatorSpeechLanguage speechLanguage)
        {
            return (int)_indicatorsFeature.SpeechLanguageAdjustment.PositionMap[speechLanguage].ParameterValues.First();
        }

        // Need to disable fall detection and manual alert before switching to STRABO phrases, since they are assigned to the voice phrases
        private async Task DisableFallDetectionAndManualAlertAsync()
        {
            // Only disable these settings if the Emergency Management feature is present
            // This is because the indicator phrase download is common to all platforms
            if (_emergencyManagementFeature != null && _digitalParameterAccess != null)
            {
                // Fall detection is only written off when the adjustment shows it on, so a device
                // with it already off gets no extra write.
                if (_emergencyManagementFeature.IsFallDetectionEnabled.Position)
                {
                    await SetFallManagementAsync(false).ConfigureAwait(false);
                }

                // The user controls feature is optional but is dereferenced here without a null
                // check; it is only reached when emergency management and parameter access are
                // both present.
                _userControlsFeature.Gestures.TryGetValue(UserControlGesture.GestureExtendedPress, out IGestureAdjustment extendedPressAdjustment);
                if (extendedPressAdjustment?.Position == UserControlFunction.ManualAlert)
                {
                    await SetManualAlertAsync(false).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// This mirrors DisableFallDetectionAndManualAlertAsync under the same guard, so it only
        /// restores what that method could have turned off.
        /// </summary>
        private async Task ReEnableFallDetectionAndManualAlertIfNeededAsync()
        {
            // Only restore these settings if the Emergency Management feature is present
            // This is because the indicator phrase download is common to all platforms
            if (_emergencyManagementFeature != null && _digitalParameterAccess != null)
            {
                // The adjustment position was not changed by the disable step, so it still
                // reflects the fitter's choice and decides whether fall detection is written back
                // on.
                if (_emergencyManagementFeature.IsFallDetectionEnabled.Position)
                {
                    await SetFallManagementAsync(true).ConfigureAwait(false);
                }
                else
                {
                    // Make sure the adjustment is still enabled since we may have disabled it while downloading STRABO phrases
                    // This will make sure it gets updated in the virtual fitting UI
                    _emergencyManagementFeature.IsFallDetectionEnabled.PositionMap[true].Enabled = true;
                }

                _userControlsFeature.Gestures.TryGetValue(UserControlGesture.GestureExtendedPress, out IGestureAdjustment extendedPressAdjustment);
                if (extendedPressAdjustment?.Position == UserControlFunction.ManualAlert)
                {
                    await SetManualAlertAsync(true).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The write is committed at once, so the device state changes before the next step in the
        /// sequence.
        /// </summary>
        private async Task SetFallManagementAsync(bool value)
        {
            var parameterValues = new DigitalInstrumentValues
            {
                { _speechLanguageLoadingParameterIdentifierProvider.FallDetectionEnabledParameter, value }
            };

            _digitalParameterAccess.WriteValues(parameterValues, MirroredParameterOption.Write);
            await _digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// The manual alert flag and both push-button extended-press parameters are written in one
        /// batch, so they never disagree on the device.
        /// </summary>
        private async Task SetManualAlertAsync(bool value)
        {
            // To turn off manual alert, we need to set the push buttons to "None"
            var parameterValue = GetPushButtonParameterValueForManualAlert(value);

            var parameterValues = new DigitalInstrumentValues
            {
                { _speechLanguageLoadingParameterIdentifierProvider.ManualAlertEnabledParameter, value },
                { _speechLanguageLoadingParameterIdentifierProvider.PushButtonOneExtendedPressParameter, parameterValue },
                { _speechLanguageLoadingParameterIdentifierProvider.PushButtonTwoExtendedPressParameter, parameterValue }
            };

            _digitalParameterAccess.WriteValues(parameterValues, MirroredParameterOption.Write);
            await _digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Zero is used as "no language" before phrases are written; any other value is a voice set
        /// id taken from the language's position map.
        /// </summary>
        private async Task SetNewVoiceLanguageAsync(int voiceLanguageIdentifier)
        {
            var parameterValues = new DigitalInstrumentValues
            {
                { IndicatorPhraseParameterIdentifierProvider.SpeechSetParameterIdentifier, voiceLanguageIdentifier }
            };

            _digitalParameterAccess.WriteValues(parameterValues, MirroredParameterOption.Write);
            await _digitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
        }

        #endregion

        #region ISpeechLanguageLoadingServiceWithPhraseValidation Members

        /// <summary>
        /// Validity is checked against the language currently selected in the adjustment, not
        /// against what the device reports.
        /// </summary>
        public async Task<bool> IsVoicePhraseDataOnDeviceValidAsync()
        {
            var speechSetIdentifier = _indicatorsFeature.SpeechLanguageAdjustment.Position;
            return await IsVoicePhraseDataValidForSpeechLanguageAsync(speechSetIdentifier).ConfigureAwait(false);
        }

        public async Task<bool> IsVoicePhraseDataValidForSpeechLanguageAsync(IndicatorSpeechLanguage language)
        {
            int voiceSetId = GetVoiceSetFromSpeechLanguage(language);
            var phrases = GetMasterPhrasesForPresets();
            _logger.Debug("Checking for valid voice phrases for SpeechSetIdentifier {0}".FormatInvariantCulture(language));
            return await _indicatorPhraseService.IsVoicePhraseDataOnDeviceValidAsync(phrases, voiceSetId, _emergencyManagementFeature != null).ConfigureAwait(false);
        }

        #endregion
        #region Virtual Methods

        /// <summary>
        /// The result is keyed by preset index and holds only presets whose memory-change indicator
        /// is enabled, set to speech, and has a phrase. It is empty when no preset qualifies.
        /// </summary>
        private Dictionary<int, string> GetMasterPhrasesForPresets()
        {
            var phraseDictionary = new Dictionary<int, string>();
            foreach (var indicatorsFeaturePreset in _indicatorsFeature.FeaturePresets)
            {
                if (indicatorsFeaturePreset.Indicators.TryGetValue(IndicatorEvent.MemoryChange, out IIndicator memoryChangeIndicator))
                {
                    if (memoryChangeIndicator.IndicatorPhrase != null && memoryChangeIndicator.IndicatorStyle.Position == IndicatorStyle.Speech && memoryChangeIndicator.Enabled.Position)
                    {
                        var translateString = memoryChangeIndicator.IndicatorPhrase.Position.Name;
                        // Add throws on a duplicate preset index, so preset indices must be unique
                        // across FeaturePresets.
                        phraseDictionary.Add(indicatorsFeaturePreset.PresetIndex, translateString);
                    }
                }
            }

            return phraseDictionary;
        }


        /// <summary>
        /// This is virtual so a platform can supply a different push-button value.
        /// </summary>
        protected virtual object GetPushButtonParameterValueForManualAlert(bool isTurnedOn)
        {
            // 76 (0x4C) is HearingAidOperationExtendedPress
            // 0 is None
            return isTurnedOn ? 76 : 0;
        }
        #endregion
    }
}
