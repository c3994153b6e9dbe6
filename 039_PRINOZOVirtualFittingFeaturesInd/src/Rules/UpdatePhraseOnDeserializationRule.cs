/*
 * Restores the selected phrase of each preset's memory-change indicator from a stored list of
 * phrase ids, but only while deserializing. Apply first checks that the speech data file can be
 * used. For each preset it reads the id at the preset's index, looks up the phrase text, and
 * selects that phrase if the position map holds it, otherwise the map's first ordered position.
 * The chosen position is enabled before it is selected.
 */
#region Using Directives

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

using PRINOZO.VirtualFitting.DataAccess;

using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

using System.Collections.Generic;

#endregion

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class UpdatePhraseOnDeserializationRule
    {
        // Fields
        #region Private Fields

        private readonly IIndicatorSpeechLanguageDataProvider _voiceLanguageDataProvider;
        private readonly IIndicatorsFeature _indicatorFeature;
        private readonly IParameterValueProvider<IReadOnlyList<int>> _phraseIdPvp;
        /// <summary>
        /// May be null; it is only called through a null-conditional access.
        /// </summary>
        private readonly ICategorizedLogger _logger;
        #endregion

        // Constructors
        #region Public Constructors

        public UpdatePhraseOnDeserializationRule(IIndicatorSpeechLanguageDataProvider voiceLanguageDataProvider, IIndicatorsFeature indicatorFeature, IParameterValueProvider<IReadOnlyList<int>> phraseIdPvp, ICategorizedLogger logger)
        {
            _voiceLanguageDataProvider = voiceLanguageDataProvider.ThrowIfNull("voiceLanguageDataProvider");
            _indicatorFeature = indicatorFeature.ThrowIfNull("indicatorFeature");
            _phraseIdPvp = phraseIdPvp.ThrowIfNull("phraseIdPvp");
            _logger = logger;
        }
        #endregion

        // Methods
        #region Public Methods

        public void Apply(ParameterValueChangedEventArgs args)
        {
            if (!args.IsDeserializing)
                return;

            // Without usable speech data every preset keeps its current phrase.
            if (!_voiceLanguageDataProvider.SpeechDataFileExistsAndCanReadOrWriteAidPhrases())
            {
                _logger?.Info("Speech data file does not exist. Phrase Id is not changed.");
                return;
            }

            foreach (IIndicatorsFeaturePreset preset in _indicatorFeature.FeaturePresets)
            {
                // Presets with no memory-change indicator, or whose indicator has no phrase
                // adjustment, are skipped.
                if (!preset.Indicators.TryGetValue(IndicatorEvent.MemoryChange, out IIndicator indicator) || indicator.IndicatorPhrase == null)
                    continue;

                // The id list is indexed by preset index, so it needs an entry for every preset
                // index reached here.
                int phraseId = _phraseIdPvp.ParameterValue[preset.PresetIndex];

                VoicePhraseData voiceData = _voiceLanguageDataProvider.GetVoicePhraseData(phraseId);

                // A missing phrase entry skips only this preset; later presets are still restored.
                if (voiceData == null)
                    continue;

                // The phrase is rebuilt from its text, and the map lookup below matches on that
                // phrase.
                IndicatorPhrase phrase = new IndicatorPhrase(voiceData.PhraseText);

                if (indicator.IndicatorPhrase.PositionMap.ContainsPosition(phrase))
                {
                    // The position is enabled before it is selected, since the stored phrase may
                    // have been disabled.
                    indicator.IndicatorPhrase.PositionMap[phrase].Enabled = true;
                    indicator.IndicatorPhrase.Position = phrase;
                }
                else
                {
                    // Fallback when the stored phrase is not in the map; this takes the first
                    // ordered position, so the map must not be empty.
                    phrase = indicator.IndicatorPhrase.PositionMap.OrderedPositions[0];
                    indicator.IndicatorPhrase.PositionMap[phrase].Enabled = true;
                    indicator.IndicatorPhrase.Position = phrase;
                }
            }
        }
        #endregion
    }
}
