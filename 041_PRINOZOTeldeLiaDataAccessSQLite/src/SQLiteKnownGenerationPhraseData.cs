/*
 * Plain property bag for one phrase record, with no validation and no links between its values.
 */
namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    internal class SQLiteKnownGenerationPhraseData
    {
        public int PhraseId { get; set; }
        public string PhraseData { get; set; }
        /// <summary>
        /// Set on its own; nothing here computes it from PhraseData.
        /// </summary>
        public int PhraseDataSizeInBytes { get; set; }
        public int PhraseChannelAndMappingKeyForVoiceIndicator { get; set; }
        public int PhraseTypeId { get; set; }
    }
}
