using System.Collections.Generic;

namespace PRINOZO.Common.DataAccess.VoiceIndicatorLanguage
{
    /// <summary>
    /// A voice language pack: its id in the voice data, language, voice gender and phrases.
    /// </summary>
    public interface IVoiceSet
    {
        int Identifier { get; }

        string Language { get; }

        string Gender { get; }

        IReadOnlyList<IVoicePhrase> VoicePhrases { get; }
    }
}
