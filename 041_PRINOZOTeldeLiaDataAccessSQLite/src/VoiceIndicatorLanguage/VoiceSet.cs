/*
 * Keeps a voice set's identity fields fixed and delays loading its phrase list until VoicePhrases
 * is first read.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.Common.DataAccess.VoiceIndicatorLanguage
{
    /// <summary>
    /// A voice set whose phrases are read from the voice data on first use.
    /// </summary>
    public class VoiceSet : IVoiceSet
    {
        private readonly Lazy<IReadOnlyList<IVoicePhrase>> _voicePhrases;

        public VoiceSet(int identifier, string language, Func<IReadOnlyList<IVoicePhrase>> getVoicePhrases, string gender, VoicePhraseGeneration phraseGeneration)
        {
            Identifier = identifier;
            Language = language;
            Gender = gender;
            PhraseGeneration = phraseGeneration;
            // A Lazy in its default thread-safe mode runs the delegate at most once, and then
            // caches the list, or any exception the delegate throws, for later reads.
            _voicePhrases = new Lazy<IReadOnlyList<IVoicePhrase>>(getVoicePhrases);
        }

        public int Identifier { get; }

        public string Language { get; }

        public string Gender { get; }

        public VoicePhraseGeneration PhraseGeneration { get; }

        public IReadOnlyList<IVoicePhrase> VoicePhrases => _voicePhrases.Value;
    }
}
