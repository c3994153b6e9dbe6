using System.Collections.Generic;

namespace PRINOZO.Common.DataAccess.VoiceIndicatorLanguage
{
    /// <summary>
    /// One spoken phrase of a voice set with the firmware data the hearing aid plays.
    /// </summary>
    public interface IVoicePhrase
    {
        int PhraseIdentifier { get; }

        IReadOnlyList<byte> PhraseData { get; }

        int PhraseDataSizeInBytes { get; }

        int PhraseChannelAndMappingKeyForVoiceIndicator { get; }

        int PhrasePresentationType { get; }

        VoicePhraseGeneration PhraseGeneration { get; }
    }
}
