/*
 * Holds one phrase of a voice set as fixed values, each set once in the constructor; nothing here
 * reads or checks them.
 */
using System.Collections.Generic;

namespace PRINOZO.Common.DataAccess.VoiceIndicatorLanguage
{
    /// <summary>
    /// A voice phrase as the voice data holds it.
    /// </summary>
    public class VoicePhrase : IVoicePhrase
    {
        public VoicePhrase(int phraseIdentifier, byte[] phraseData, int phraseDataSizeInBytes,
            int phraseChannelAndMappingKeyForVoiceIndicator, int phrasePresentationType, VoicePhraseGeneration phraseGeneration)
        {
            PhraseIdentifier = phraseIdentifier;
            // The array itself is exposed as a read-only list, so later changes to the caller's
            // array show through it.
            PhraseData = phraseData;
            // The size is stored as given and is not compared with the array's length.
            PhraseDataSizeInBytes = phraseDataSizeInBytes;
            PhraseChannelAndMappingKeyForVoiceIndicator = phraseChannelAndMappingKeyForVoiceIndicator;
            PhrasePresentationType = phrasePresentationType;
            PhraseGeneration = phraseGeneration;
        }

        public int PhraseIdentifier { get; }

        public IReadOnlyList<byte> PhraseData { get; }

        public int PhraseDataSizeInBytes { get; }

        public int PhraseChannelAndMappingKeyForVoiceIndicator { get; }

        public int PhrasePresentationType { get; }

        public VoicePhraseGeneration PhraseGeneration { get; }
    }
}
