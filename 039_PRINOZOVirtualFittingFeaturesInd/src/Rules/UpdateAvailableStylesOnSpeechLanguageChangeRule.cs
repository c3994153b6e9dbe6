/*
 * Refreshes which indicators may use the Speech style after the speech language changes. It reads
 * the phrase types that the speech data provider reports for the selected language, then for each
 * listed indicator event enables Speech only if the matching phrase type is present. An indicator
 * currently on Speech that loses support is first moved to another enabled style. Nothing changes
 * when the speech data file check fails.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class UpdateAvailableStylesOnSpeechLanguageChangeRule
    {
        /// <summary>
        /// Keyed by indicator event; events listed below that are absent from this dictionary are
        /// skipped.
        /// </summary>
        private readonly IReadOnlyDictionary<IndicatorEvent, IIndicator> _indicators;
        private readonly IIndicatorSpeechLanguageDataProvider _voiceLanguageDataProvider;
        private readonly IAdjustment<IndicatorSpeechLanguage> _speechLanguageAdjustment;

        public UpdateAvailableStylesOnSpeechLanguageChangeRule(
            IReadOnlyDictionary<IndicatorEvent, IIndicator> indicators,
            IIndicatorSpeechLanguageDataProvider voiceLanguageDataProvider,
            IAdjustment<IndicatorSpeechLanguage> speechLanguageAdjustment)
        {
            indicators.ThrowIfNull(nameof(indicators));
            voiceLanguageDataProvider.ThrowIfNull(nameof(voiceLanguageDataProvider));
            speechLanguageAdjustment.ThrowIfNull(nameof(speechLanguageAdjustment));

            _indicators = indicators;
            _voiceLanguageDataProvider = voiceLanguageDataProvider;
            _speechLanguageAdjustment = speechLanguageAdjustment;
        }

        public void ApplyWhenSpeechLanguageChanges()
        {
            if (!_voiceLanguageDataProvider.SpeechDataFileExistsAndCanReadOrWriteAidPhrases())
                return;

            // The first parameter value of the selected language's position item, cast to int, is
            // the key passed to the provider.
            var phraseTypes = _voiceLanguageDataProvider.GetPhraseTypes((int)_speechLanguageAdjustment.PositionMap[_speechLanguageAdjustment.Position].ParameterValues.First());

            // Each call is independent, and several events share one phrase type, so they gain or
            // lose Speech together.
            UpdateStyle(phraseTypes, IndicatorEvent.MemoryChange, VoicePhraseType.NumberOfProgramsAvailableForSwitching);
            UpdateStyle(phraseTypes, IndicatorEvent.Telephone, VoicePhraseType.PhonePrefix);
            UpdateStyle(phraseTypes, IndicatorEvent.Mute, VoicePhraseType.MuteOnOff);
            UpdateStyle(phraseTypes, IndicatorEvent.Shutdown, VoicePhraseType.ShutDownModeWarning);
            UpdateStyle(phraseTypes, IndicatorEvent.SelfCheckPass, VoicePhraseType.SelfCheckPass);
            UpdateStyle(phraseTypes, IndicatorEvent.SelfCheckFail, VoicePhraseType.SelfCheckFail);
            UpdateStyle(phraseTypes, IndicatorEvent.AppointmentReminder, VoicePhraseType.SelfCheckFail);
            UpdateStyle(phraseTypes, IndicatorEvent.VCIncrease, VoicePhraseType.SelectableVolumeControlTone);
            UpdateStyle(phraseTypes, IndicatorEvent.VCDecrease, VoicePhraseType.SelectableVolumeControlTone);
            UpdateStyle(phraseTypes, IndicatorEvent.VCMax, VoicePhraseType.SelectableVolumeControlTone);
            UpdateStyle(phraseTypes, IndicatorEvent.VCMin, VoicePhraseType.SelectableVolumeControlTone);
            UpdateStyle(phraseTypes, IndicatorEvent.VCProgrammed, VoicePhraseType.SelectableVolumeControlTone);
            UpdateStyle(phraseTypes, IndicatorEvent.VCSteps, VoicePhraseType.SelectableVolumeControlTone);
            UpdateStyle(phraseTypes, IndicatorEvent.LowBattery, VoicePhraseType.LowBattery);
            UpdateStyle(phraseTypes, IndicatorEvent.PowerOn, VoicePhraseType.PowerOn);
        }

        private void UpdateStyle(ISet<VoicePhraseType> phraseTypes, IndicatorEvent indicatorEvent, VoicePhraseType phraseType)
        {
            // Only indicators whose style map has a Speech entry are touched; the others keep
            // their styles.
            if (_indicators.TryGetValue(indicatorEvent, out var indicator) &&
                indicator.IndicatorStyle.PositionMap.TryGetPositionItem(IndicatorStyle.Speech, out var item))
            {
                var isEnabled = phraseTypes.Contains(phraseType);

                // The position moves off Speech before Speech is disabled below; First fails if no
                // other enabled style exists.
                if (indicator.IndicatorStyle.Position == IndicatorStyle.Speech && !isEnabled)
                {
                    // Select the first enabled style in order that is not the speech style.
                    indicator.IndicatorStyle.Position = indicator.IndicatorStyle.PositionMap.ToOrderedEnumerable().First(x => x.Key != IndicatorStyle.Speech && x.Value.Enabled).Key;
                }

                // Speech is re-enabled when the language supports it, but an indicator moved away
                // earlier is not switched back to Speech.
                item.Enabled = isEnabled;
            }
        }
    }
}
