/*
 * Keeps the shared voice phrase parameters in GlobalPhrasePvps in step with the indicator
 * settings. For a preset's speech or tone indicator, and for the event indicators that are not
 * tied to a memory, it looks up voice phrase data by phrase name and voice set ID. It then writes
 * the phrase ID, and for speech phrases the byte length, into per-index lists. All three public
 * methods return early during deserialization unless a preset move is in progress. The speech and
 * tone paths then call UpdateProfessionalPresetNames, which pairs each non-streaming preset's
 * phrase ID with the MDA index of its current environment to rebuild the preset name parameters.
 * The MDA parameter's position inside the environment position map is found on first use and
 * cached in a field for later calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.ParameterTransformations;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class UpdatePhraseParametersRule
    {
        #region Private Fields

        private readonly IIndicatorSpeechLanguageDataProvider _indicatorSpeechLanguageDataProvider;
        private readonly IVoiceLanguageDataProvider _voiceLanguageDataProvider;
        private readonly GlobalPhrasePvps _globalPhrasePvps;
        private readonly IEnvironmentsFeature _environmentsFeature;
        private readonly IEnvironmentNameTranslatorService _environmentNameTranslatorService;
        private readonly IAdjustment<IndicatorSpeechLanguage> _speechLanguageAdjustment;
        private readonly IPresetConfiguration _presetConfiguration;
        /// <summary>
        /// Position of the MDA environment parameter within an environment position map entry's
        /// parameter values; null until UpdateProfessionalPresetNames first finds it, then reused
        /// by every later call and for every preset.
        /// </summary>
        private int? _environmentAdjustmentMdaParameterIndex;

        #endregion Private Fields

        #region Constructors

        public UpdatePhraseParametersRule
        (
            IIndicatorSpeechLanguageDataProvider indicatorSpeechLanguageDataProvider,
            IVoiceLanguageDataProvider voiceLanguageDataProvider,
            GlobalPhrasePvps globalPhrasePvps,
            IEnvironmentsFeature environmentsFeature,
            IEnvironmentNameTranslatorService environmentTranslationService,
            IAdjustment<IndicatorSpeechLanguage> speechLanguageAdjustment,
            IPresetConfiguration presetConfiguration
        )
        {
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            _indicatorSpeechLanguageDataProvider = indicatorSpeechLanguageDataProvider.ThrowIfNull(nameof(indicatorSpeechLanguageDataProvider));
            _voiceLanguageDataProvider = voiceLanguageDataProvider.ThrowIfNull(nameof(voiceLanguageDataProvider));
            _globalPhrasePvps = globalPhrasePvps.ThrowIfNull(nameof(globalPhrasePvps));
            _environmentNameTranslatorService = environmentTranslationService;
            _speechLanguageAdjustment = speechLanguageAdjustment;
            _presetConfiguration = presetConfiguration;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Updates the phrase ID and length entries at presetIndex for the phrase currently
        /// selected in phraseAdjustment, then rebuilds the preset names.
        /// </summary>
        public void ApplyForSpeechIndicators
        (
            IAdjustment<IndicatorPhrase> phraseAdjustment,
            int presetIndex,
            bool isDeserializing,
            bool isPresetMovementInProgress,
            bool forcePhraseNameToUseVoicePhraseForDisabledEnvironment
        )
        {
            // Only run on deserialization when not swapping presets
            if (isDeserializing && !isPresetMovementInProgress)
            {
                return;
            }

            // Only presets with a phrase name parameter are handled
            IParameterValueProvider<string> phrasePvp = null;
            // The null-conditional call leaves phrasePvp null when the dictionary itself is
            // missing, so one null test covers both a missing dictionary and a missing key.
            _globalPhrasePvps.PhraseNamePvps?.TryGetValue(presetIndex, out phrasePvp);
            if (phrasePvp == null)
            {
                return;
            }

            // Without a usable speech data file no phrase can be looked up, so nothing is changed.
            if (!_indicatorSpeechLanguageDataProvider.SpeechDataFileExistsAndCanReadOrWriteAidPhrases())
            {
                return;
            }

            // 1. Find the current speech language

            int voiceSetId;

            if (_speechLanguageAdjustment.Position == IndicatorSpeechLanguage.None)
            {
                // Fall back to the English male voice set when no speech language is selected
                voiceSetId =
                    Convert.ToInt32
                    (
                        _speechLanguageAdjustment.PositionMap[IndicatorSpeechLanguage.EnglishMale].ParameterValues.First(),
                        CultureInfo.InvariantCulture
                    );
            }
            else
            {
                // The voice set ID is the first parameter value of the selected language's
                // position map entry, parsed with the invariant culture; for example a first value
                // of "3" gives voiceSetId 3.
                voiceSetId =
                    Convert.ToInt32
                    (
                        _speechLanguageAdjustment.PositionMap[_speechLanguageAdjustment.Position].ParameterValues.First(),
                        CultureInfo.InvariantCulture
                    );
            }

            // The lookup key is the selected phrase's name together with the voice set ID found in
            // step 1.
            string phraseName = phraseAdjustment.Position.Name;
            VoicePhraseData voicePhraseData = _indicatorSpeechLanguageDataProvider
                .GetVoicePhraseDataForMasterNameAndVoiceSetId(phraseName, voiceSetId);

            // A missing record throws before either list is written, so the ID and length lists
            // are never left half updated for this preset.
            if (voicePhraseData == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"Unable to find voice phase data for master phrase {phraseName} and voice set ID {voiceSetId} in product catalog cache."));
            }

            // The current list is copied, the presetIndex entry is replaced and the copy is
            // assigned back, so the setter receives a new list rather than a mutated one;
            // presetIndex must be below the list count or the indexer throws
            // ArgumentOutOfRangeException.
            List<int> phraseIds = new(_globalPhrasePvps.PhraseIdPvp.ParameterValue)
            {
                [presetIndex] = voicePhraseData.PhraseId
            };
            _globalPhrasePvps.PhraseIdPvp.ParameterValue = phraseIds;

            // The byte length goes through the same copy, replace and assign step at the same
            // index, keeping the two lists aligned by preset.
            List<int> phraseLengths = new(_globalPhrasePvps.PhraseLengthPvp.ParameterValue)
            {
                [presetIndex] = voicePhraseData.SizeInBytes
            };
            _globalPhrasePvps.PhraseLengthPvp.ParameterValue = phraseLengths;

            UpdateProfessionalPresetNames();
        }

        /// <summary>
        /// Rebuilds the name parameter of each non-streaming preset from its phrase ID and the MDA
        /// index of its current environment.
        /// </summary>
        private void UpdateProfessionalPresetNames()
        {
            Dictionary<int, IParameterValueProvider<string>> namePvps = _globalPhrasePvps.PhraseNamePvps;
            IReadOnlyList<int> phraseIds = _globalPhrasePvps.PhraseIdPvp?.ParameterValue;

            // There is nothing to pair when either shared parameter is absent.
            if (namePvps == null || phraseIds == null)
            {
                return;
            }

            //
            // Don't generate voice names for additional "extraneous" feature presets in streaming images (preset emulation)
            //

            int streamedPresetIndexesLast = _presetConfiguration.FittingPresets.Count - _presetConfiguration.AutoStreamingPresets.Count;

            // Presets from index streamedPresetIndexesLast upward are left out; with 6 fitting
            // presets and 2 auto-streaming presets the count is 4 and only phrase IDs 0 to 3 are
            // used, and Take stops early if the list is shorter.
            int[] phraseIdsStreamed = phraseIds.Take(streamedPresetIndexesLast).ToArray();

            //
            // Get the MDA parameter index of the environment adjustment and the MDA indexes of the environments
            //

            if (!_environmentAdjustmentMdaParameterIndex.HasValue)
            {
                // Find the first sufficiently specific MDA environment parameter in the preset environment adjustment

                IPositionMap<EnvironmentName> environmentNamePositionMap = _environmentsFeature.FeaturePresets[0].Environment.PositionMap;

                // Scans parameter identifiers in order and keeps the first whose name matches
                // either MDA environment name; the index found on preset 0's map is then used for
                // every preset.
                for (int i = 0; i < environmentNamePositionMap.ParameterIdentifiers.Count; ++i)
                {
                    if (environmentNamePositionMap.ParameterIdentifiers[i].Name == ManufacturerDataArea.Mda.MemoryEnvironments.Name)
                    {
                        // This is the most common/best case
                    }
                    else if (environmentNamePositionMap.ParameterIdentifiers[i].Name == "MDA_MemoryEnvironment")
                    {
                        // This is the Pocket Hearing Instrument's Memory Environment exception case - must display the same environment name as every other device
                    }
                    else
                    {
                        // Any other identifier is skipped; the two matching branches fall through
                        // to store the index.
                        continue;
                    }

                    _environmentAdjustmentMdaParameterIndex = i;
                    break;
                }

                // This should be impossible in an PRINOZO-authored configuration.xml unless the parameter position map is somehow badly broken

                if (!_environmentAdjustmentMdaParameterIndex.HasValue)
                {
                    // Because the field stays null on this path, the next call scans again and
                    // throws again.
                    throw new NotImplementedException("This Environments adjustment does not have a parameter for the MDA.");
                }
            }

            // Holds one entry per non-streaming preset, in the same order as phraseIdsStreamed, so
            // the two arrays line up by position.
            int[] environmentsMdaIndexes = new int[streamedPresetIndexesLast];

            for (int presetIndex = 0; presetIndex < streamedPresetIndexesLast; ++presetIndex)
            {
                IAdjustment<EnvironmentName> environmentNameAdjustment = _environmentsFeature.FeaturePresets[presetIndex].Environment;

                // Reads the value at the cached MDA index from the current environment's position
                // map entry and converts it to an int.
                environmentsMdaIndexes[presetIndex] =
                    Convert.ToInt32
                    (
                        environmentNameAdjustment.PositionMap[environmentNameAdjustment.Position].ParameterValues[_environmentAdjustmentMdaParameterIndex.Value],
                        CultureInfo.InvariantCulture
                    );
            }

            // Phrase IDs and environment MDA indexes are passed as parallel arrays, so entry i of
            // each describes preset i.
            IList<string> professionalPresetNames = _voiceLanguageDataProvider.CreateProfessionalPresetNames(phraseIdsStreamed, environmentsMdaIndexes);

            // Names are written back by index starting at 0; a name index with no key in namePvps
            // throws KeyNotFoundException.
            for (int presetIndex = 0; presetIndex < professionalPresetNames.Count(); presetIndex++)
            {
                namePvps[presetIndex].ParameterValue = professionalPresetNames[presetIndex];
            }
        }

        /// <summary>
        /// Writes phrase IDs and lengths for event indicators that are not tied to a memory, at the
        /// list indexes chosen by GetVoicePhraseDataForNonMemoryIndicators; preset names are not
        /// touched.
        /// </summary>
        public void ApplyForNonMemoryIndicators
        (
            IIndicatorsFeature indicatorsFeature,
            bool hasEmergencyManagement,
            bool isDeserializing,
            bool isPresetMovementInProgress,
            bool isPiccolo
        )
        {
            // Only run on deserialization when not swapping presets
            if (isDeserializing && !isPresetMovementInProgress)
            {
                return;
            }

            if (!_indicatorSpeechLanguageDataProvider.SpeechDataFileExistsAndCanReadOrWriteAidPhrases())
            {
                return;
            }

            // ReSharper disable once SuggestVarOrType_Elsewhere
            IDictionary<int, VoicePhraseData> voicePhraseDataForNonMemoryIndicators = GetVoicePhraseDataForNonMemoryIndicators
            (
                indicatorsFeature,
                hasEmergencyManagement,
                isPiccolo
            );

            // The map is empty only when the speech language is None, and in that case the lists
            // stay as they are.
            if (voicePhraseDataForNonMemoryIndicators.Count == 0)
            {
                return;
            }

            List<int> phraseIds = new(_globalPhrasePvps.PhraseIdPvp.ParameterValue);
            List<int> phraseLengths = new(_globalPhrasePvps.PhraseLengthPvp.ParameterValue);

            // Each key is used directly as an index into both lists, so both lists must be longer
            // than the largest key, for example 14 when a PhoneLeftBehind indicator exists.
            foreach (KeyValuePair<int, VoicePhraseData> kvp in voicePhraseDataForNonMemoryIndicators)
            {
                phraseIds[kvp.Key] = kvp.Value.PhraseId;
                phraseLengths[kvp.Key] = kvp.Value.SizeInBytes;
            }

            _globalPhrasePvps.PhraseIdPvp.ParameterValue = phraseIds;
            _globalPhrasePvps.PhraseLengthPvp.ParameterValue = phraseLengths;
        }

        /// <summary>
        /// Maps list indexes to phrase data for the event phrases this device uses. With emergency
        /// management and isPiccolo both true the keys are 4 to 13, ten entries, plus 14 when a
        /// PhoneLeftBehind indicator exists; with both false only key 4 remains. The speech
        /// language is read from indicatorsFeature, not from the adjustment held by the rule.
        /// </summary>
        private Dictionary<int, VoicePhraseData> GetVoicePhraseDataForNonMemoryIndicators
        (
            IIndicatorsFeature indicatorsFeature,
            bool hasEmergencyManagement,
            bool isPiccolo
        )
        {
            IAdjustment<IndicatorSpeechLanguage> speechLanguageAdjustment = indicatorsFeature.SpeechLanguageAdjustment;
            if (speechLanguageAdjustment.Position == IndicatorSpeechLanguage.None)
            {
                // With no speech language there is no voice set to search, so an empty map is
                // returned.
                return new Dictionary<int, VoicePhraseData>();
            }

            Dictionary<int, string> eventMasterIdsToPhraseDescriptions = new()
            {
                { 4, "Battery" }
            };

            if (hasEmergencyManagement)
            {
                eventMasterIdsToPhraseDescriptions.Add(5, "AlertSent");
                eventMasterIdsToPhraseDescriptions.Add(6, "AlertReceived");
                eventMasterIdsToPhraseDescriptions.Add(7, "AlertCancelled");
                if (isPiccolo)
                {
                    eventMasterIdsToPhraseDescriptions.Add(13, "AlertFailure");
                }
            }

            if (isPiccolo)
            {
                eventMasterIdsToPhraseDescriptions.Add(8, "Default Volume");
                eventMasterIdsToPhraseDescriptions.Add(9, "Louder");
                eventMasterIdsToPhraseDescriptions.Add(10, "Softer");
                eventMasterIdsToPhraseDescriptions.Add(11, "Maximum Volume");
                eventMasterIdsToPhraseDescriptions.Add(12, "Minimum Volume");
            }

            if (indicatorsFeature.Indicators?.ContainsKey(IndicatorEvent.PhoneLeftBehind) ?? false)
            {
                eventMasterIdsToPhraseDescriptions.Add(14, "PhoneLeftBehind");
            }

            // No EnglishMale fallback is needed here because the None case has already returned.
            int voiceSetId =
                Convert.ToInt32
                (
                    speechLanguageAdjustment.PositionMap[speechLanguageAdjustment.Position].ParameterValues.First(),
                    CultureInfo.InvariantCulture
                );

            // Every description is looked up in the same voice set; a lookup that finds nothing
            // stores null, which the loop below catches.
            Dictionary<int, VoicePhraseData> result = eventMasterIdsToPhraseDescriptions.ToDictionary
            (
                // Key
                kvp => kvp.Key,

                // Value
                kvp => _indicatorSpeechLanguageDataProvider.GetVoicePhraseDataForMasterNameAndVoiceSetId(kvp.Value, voiceSetId)
            );

            // All lookups are checked before returning, so the caller writes either every phrase
            // or none.
            foreach (KeyValuePair<int, VoicePhraseData> kvp in result)
            {
                if (kvp.Value == null)
                {
                    throw new InvalidOperationException(FormattableString.Invariant(
                        $"Unable to find voice phase data for phrase master ID {kvp.Key} and voice set ID {voiceSetId} in product catalog cache."));
                }
            }

            return result;
        }

        /// <summary>
        /// For a tone style indicator, sets the phrase ID at presetIndex to that of the default
        /// phrase for the preset's environment, then rebuilds the preset names; the length list is
        /// left unchanged.
        /// </summary>
        public void ApplyForToneIndicators
        (
            IIndicator changedIndicator,
            int presetIndex,
            bool isDeserializing,
            bool isPresetMovementInProgress,
            bool isPiccolo
        )
        {
            // Only run on deserialization when not swapping presets
            if (isDeserializing && !isPresetMovementInProgress)
            {
                return;
            }

            // Only presets with a phrase name parameter are handled
            IParameterValueProvider<string> phrasePvp = null;
            // Comparing with true covers both a missing dictionary, which gives null, and a
            // missing key, which gives false.
            if (_globalPhrasePvps.PhraseNamePvps?.TryGetValue(presetIndex, out phrasePvp) != true)
            {
                return;
            }

            // Only handle the special tone indicator style here
            if (changedIndicator.IndicatorStyle.Position != IndicatorStyle.Tone)
            {
                return;
            }

            // Reads the current speech language's first parameter value directly, with no fallback
            // for None on this path.
            int toneVoiceLanguagePvp =
                Convert.ToInt32
                (
                    _speechLanguageAdjustment.PositionMap[_speechLanguageAdjustment.Position].ParameterValues.First(),
                    CultureInfo.InvariantCulture
                );

            IndicatorPhrase phrase = _indicatorSpeechLanguageDataProvider.GetDefaultPhraseForEnvironment
            (
                _environmentsFeature.FeaturePresets[presetIndex].Environment.Position,
                isPiccolo,
                presetIndex
            );

            IVoicePhrase voicePhrase = _voiceLanguageDataProvider.GetPhraseData(phrase.Name, toneVoiceLanguagePvp);

            // When no phrase data is found for this name and language, the ID already stored at
            // presetIndex is kept, so the copy below writes back the same value.
            int phraseId = voicePhrase != null ? voicePhrase.PhraseIdentifier : _globalPhrasePvps.PhraseIdPvp.ParameterValue[presetIndex];
            List<int> phraseIds = new(_globalPhrasePvps.PhraseIdPvp.ParameterValue)
            {
                [presetIndex] = phraseId
            };
            _globalPhrasePvps.PhraseIdPvp.ParameterValue = phraseIds;

            UpdateProfessionalPresetNames();
        }

        #endregion Public Methods
    }
}
