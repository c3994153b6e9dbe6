namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    using System.Collections.Generic;
    using Common.DataAccess.VoiceIndicatorLanguage;

    /// <summary>
    /// Class to create representation of a voiceset as stored in the DB
    /// </summary>
    internal class SQLiteVoiceSet
    {
        /// <summary>
        ///The unique id for this voice set in the DB.       
        /// </summary>  
        public int VoiceSetId { get; set; } 

        /// <summary>
        /// The language of the Voice Phrase
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// List of the voice phrases in the DB for the specified language
        /// </summary>
        public List<VoicePhrase> VoicePhrases { get; set; }

        /// <summary>
        /// Represents the gender of the voice file. 
        /// </summary>
        public string Gender { get; set; }

        /// <summary>
        /// Common name for the voiceset.
        /// </summary>
        public string GenerationName { get; set; }
    }
}
