/*
 * Switches the device's voice language. It reads the phrases of a chosen voice set from the data
 * provider, validates them, packs them into one phrase data block with a header per phrase, and
 * hands headers and data to the parameter provider for writing. The language identifier is set to
 * none before the write and to the new value only afterwards, so an exception while parsing or
 * writing stops before the new identifier is set. Finally each voice indicator group is pointed at
 * the phrase for its presentation type. Available and current voice sets are looked up through the
 * same data provider.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class VoiceLanguageService : IVoiceLanguageService
    {
        [NeedsDependency]
        private IVoiceLanguageDataProvider _partProvider;

        [NeedsDependency]
        private IIndicatorAccess _indicatorAccess;

        [SubMembersNeedDependencies]
        private readonly IVoiceLanguageParameterProvider _parameterProvider;
        private readonly VoicePhraseGeneration _voicePhraseGeneration;
        private readonly ICategorizedLogger _logger;

        public VoiceLanguageService(IVoiceLanguageParameterProvider parameterProvider,VoicePhraseGeneration voicePhraseGeneration, ICategorizedLogger logger)
        {
            _parameterProvider = parameterProvider;
            _voicePhraseGeneration = voicePhraseGeneration.ThrowIfValueIsUndefined("voicePhraseGeneration");
            _logger = logger;
        }

        /// <summary>
        /// Returns the available voice indicator voice sets based on the available sets in the Zenrovio database
        /// filtered by the hearing instrument model
        /// </summary>
        /// <returns>available voice sets</returns>
        public IEnumerable<IVoiceSet> GetAvailableVoiceSets()
        {
            return _partProvider.GetAvailableVoiceSets(_voicePhraseGeneration);
        }

        public void UpdateVoiceSet(IVoiceSet voiceSet)
        {
            if (voiceSet.VoicePhrases == null) 
                throw new ArgumentException("The property VoicePhrases was null on the provided voice set object.", "voiceSet");
            var stopWatch = Stopwatch.StartNew();
            _logger.Info("Starting Voice Language Update to {0}", voiceSet.VoicePhrases);

            // The list is built once, so validation, parsing and indicator mapping all work on the
            // same phrases without querying the provider again.
            var voiceData = GetVoiceLanguageData(voiceSet);

            _logger.Info("Acquired Voice Language Data. {0} elapsed.", stopWatch.Elapsed);

            // Validation runs before the parameter provider is initialized or changed, so invalid
            // data leaves the current language settings untouched.
            if (!VoiceLanguageDataIsValid(voiceData))
                throw new ArgumentException("Voice phrases from the database for the language " + voiceSet.Identifier +
                                            " are not valid.");

            InitializeParameterProvider();
            _logger.Debug("Setting voice language to none.");
            PrepareForFailureScenarioBySettingVoiceLanguageToNone();

            var value = ParseLanguageData(voiceData);
            _logger.Info("Parsed language data. {0} elapsed.",
                           stopWatch.Elapsed);
            // Both setters run before WritePhraseHeaderAndData, which then writes headers and data
            // in one call.
            SetNewVoiceLanguagePhraseHeaders(value.Item1);
            SetNewVoiceLanguagePhraseData(value.Item2);
            WriteNewVoiceLanguagePhraseHeadersAndData();

            _logger.Info("Wrote data to aid. {0} elapsed.",
                           stopWatch.Elapsed);
            SetVoiceLanguageToNew(voiceSet.Identifier);
            _logger.Debug("Setting indicators to new language.");
            SetVoiceIndicatorsToUseNewLanguagePhrases(voiceData);

            _logger.Info("Voice Language update complete. {0} elapsed.",
                           stopWatch.Elapsed);
        }

        private void InitializeParameterProvider()
        {
            _parameterProvider.Initialize();
        }

        private void SetVoiceIndicatorsToUseNewLanguagePhrases(IEnumerable<IVoicePhrase> voicePhrases)
        {
            // With no indicator groups nothing is mapped, but the new language has already been
            // set.
            if (_indicatorAccess.AvailableIndicatorGroups == null)
                return;

            var helper = CreateHelperObjectForMappingIndicatorToSpeechIndex(voicePhrases);

            foreach (var indicator in _indicatorAccess.AvailableIndicatorGroups)
                {
                    var indicatorGroup = (_indicatorAccess.GetIndicatorGroup(indicator));

                    // Groups without a voice indicator, or whose voice indicator does not present
                    // phrases, keep their current phrase.
                    if(indicatorGroup == null || !(indicatorGroup.VoiceIndicator is IVoiceIndicatorPhrasePresentation))
                        continue;
                    
                    // Takes the first matching helper that is not yet used. A presentation type
                    // that occurs once is never marked used, so every indicator of that type gets
                    // the same phrase. A repeated type hands out its phrases in list order, one
                    // per indicator. Example: phrases of types A, B, B with keys 5, 7, 9 and
                    // indicators B, B, B, A give 7, 9, unchanged, 5.
                    foreach (var mappingHelper in helper)
                        if (((IVoiceIndicatorPhrasePresentation)indicatorGroup.VoiceIndicator).PresentationType == mappingHelper.PresentationType &&
                           !mappingHelper.HasThisOccuranceBeenUsed)
                        {
                            ((IVoiceIndicatorPhrasePresentation)(indicatorGroup.VoiceIndicator)).PhraseToPlay = mappingHelper.SpeechIndex;

                            if (!mappingHelper.MultipleOccurancesOfPresentationType)
                                break;

                            mappingHelper.HasThisOccuranceBeenUsed = true;
                            break;
                        }
                }
        }

        private static IEnumerable<IndicatorToPhraseMapperHelper> CreateHelperObjectForMappingIndicatorToSpeechIndex(
            IEnumerable<IVoicePhrase> voicePhrases)
        {
            // SpeechIndex is the phrase's channel-and-mapping key, which becomes PhraseToPlay on a
            // matching indicator.
            var helper = voicePhrases.Select(phrase => new IndicatorToPhraseMapperHelper((PhrasePresentationType)phrase.PhrasePresentationType, phrase.PhraseChannelAndMappingKeyForVoiceIndicator));
            // Select does not return an array, so ToArray runs here; the flags below must be set
            // on the same objects that are returned, and a lazy query would create new ones on
            // each enumeration.
            var helperArray = helper as IndicatorToPhraseMapperHelper[] ?? helper.ToArray();

            // Every phrase whose presentation type occurs more than once is flagged, so during
            // mapping each of those phrases is used only once.
            foreach (var group in from x in helperArray  group x by x.PresentationType into g where g.Skip(1).Any() select g)
                foreach (var groupItems in group)
                    groupItems.MultipleOccurancesOfPresentationType = true;

            return helperArray;
        }

        private IEnumerable<IVoicePhrase> GetVoiceLanguageData(IVoiceSet voiceSet)
        {
            return _partProvider.GetVoicePhraseList(voiceSet.Identifier).ToList();
        }

        private void SetVoiceLanguageToNew(int voiceLanguageIdentifier)
        {
            _parameterProvider.SetNewVoiceLanguage(voiceLanguageIdentifier);
        }

        private void WriteNewVoiceLanguagePhraseHeadersAndData()
        {
            _parameterProvider.WritePhraseHeaderAndData();

        }
        private void SetNewVoiceLanguagePhraseData(byte[] phraseData)
        {
            _parameterProvider.SetPhraseData(phraseData);
        }

        private void SetNewVoiceLanguagePhraseHeaders(IEnumerable<IVoiceLanguagePhraseHeader> phraseHeaders)
        {
            _parameterProvider.SetPhraseHeader(phraseHeaders.ToList());
        }

        /// <summary>
        /// Looks up the set by the identifier that the parameter provider currently holds.
        /// </summary>
        public IVoiceSet GetCurrentVoiceSet()
        {
            return _partProvider.GetCurrentVoiceSet(_parameterProvider.VoiceLanguageIdentifier);
        }

        private void PrepareForFailureScenarioBySettingVoiceLanguageToNone()
        {
            _parameterProvider.SetVoiceLanguageToNone();
        }

        /// <summary>
        /// Rejects a null or empty list, a null phrase, a declared size below 1, or a declared size
        /// smaller than the phrase's actual data; for example, a phrase declaring 10 bytes with 12
        /// bytes of data fails.
        /// </summary>
        private static bool VoiceLanguageDataIsValid(IEnumerable<IVoicePhrase> voiceData)
        {
            if (voiceData == null)
                return false;

            if (!voiceData.Any())
                return false;

            foreach (var voicePhrase in voiceData)
            {
                if (voicePhrase == null)
                    return false;
                
                if (voicePhrase.PhraseDataSizeInBytes < 1)
                    return false;

                if (voicePhrase.PhraseDataSizeInBytes < voicePhrase.PhraseData.Count)
                    return false;
            }
            return true;
        }

        private static bool AllPhrasesCanFitInWaveDataBlock(IEnumerable<IVoicePhrase> voiceData, int sizeOfWaveDataBlock)
        {
            // Sums the declared sizes, not the translated lengths that ParseLanguageData uses for
            // addressing.
            var bytesInThePhraseData = voiceData.Sum(x => x.PhraseDataSizeInBytes);

            if (sizeOfWaveDataBlock < bytesInThePhraseData)
                return false;
            return true;
        }

        private Tuple<IEnumerable<IVoiceLanguagePhraseHeader>, byte[]> ParseLanguageData(IEnumerable<IVoicePhrase> voiceData)
        {
            var phraseHeaders = new List<IVoiceLanguagePhraseHeader>();
            // The block is sized by the provider rather than by the phrases, so any space left
            // after the last phrase stays zero.
            var phraseData = new byte[_parameterProvider.AllowedSizeForDataForAllPhrases()];

            if (!AllPhrasesCanFitInWaveDataBlock(voiceData, phraseData.Length))
                throw new ArgumentException("Wave Data Memory Block is smaller than the total phrases in the language");

            int numberOfBytesUsedSoFar = 0;
            int byteIndex = 0;
            foreach (var voicePhrase in voiceData)
            {
                // The cast requires the concrete VoicePhrase type; any other IVoicePhrase
                // implementation throws InvalidCastException here.
                var eachPhrase = (VoicePhrase)voicePhrase;
                var phraseHeader = new VoiceLanguagePhraseHeader
                {
                    ChannelAndMappingKeyForVoiceIndicator = eachPhrase.PhraseChannelAndMappingKeyForVoiceIndicator,
                    PhrasePresentationType = (PhrasePresentationType) eachPhrase.PhrasePresentationType,
                    Id = eachPhrase.PhraseIdentifier,
                    Length = eachPhrase.PhraseDataSizeInBytes
                };

                // The translated length depends on both the declared size and the channel key, and
                // it, not the declared size, advances the address and the copy position.
                var bytesInPhraseDataAfterTranslat = _parameterProvider.GetPhraseDataLengthAfterRunningThroughByteToWordTranslator(eachPhrase.PhraseDataSizeInBytes, eachPhrase.PhraseChannelAndMappingKeyForVoiceIndicator);
                phraseHeader.CueCorrectionFactor = 0;
                // Each address is the sum of the translated lengths of the phrases before it; for
                // example, translated lengths 120 and 60 put the first phrase at 0 and the second
                // at 120.
                phraseHeader.Address = numberOfBytesUsedSoFar;

                phraseHeaders.Add(phraseHeader);

                // The raw phrase bytes are copied at the same position that the header records as
                // its address.
                eachPhrase.PhraseData.AsCollection().CopyTo(phraseData, byteIndex);

                numberOfBytesUsedSoFar = numberOfBytesUsedSoFar + bytesInPhraseDataAfterTranslat;
                byteIndex = byteIndex + bytesInPhraseDataAfterTranslat;
            }

            return new Tuple<IEnumerable<IVoiceLanguagePhraseHeader>, byte[]>(phraseHeaders, phraseData);
        }

    }

    /// <summary>
    /// Mapping state for one phrase: its presentation type, the key given to indicators, whether
    /// its type occurs more than once, and whether it has already been assigned.
    /// </summary>
    internal class IndicatorToPhraseMapperHelper
    {
        public PhrasePresentationType PresentationType { get; set; }
        public int SpeechIndex { get; set; }
        public bool MultipleOccurancesOfPresentationType { get; set; }
        public bool HasThisOccuranceBeenUsed { get; set; }

        public IndicatorToPhraseMapperHelper(PhrasePresentationType presentationType, int speechIndex)
        {
            PresentationType = presentationType;
            SpeechIndex = speechIndex;
        }
    }
}
