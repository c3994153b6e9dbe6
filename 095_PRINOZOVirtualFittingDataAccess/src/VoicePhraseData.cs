namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Row of a voice phrase of the voice data file (columns named as the queries alias them).
    /// </summary>
    public class VoicePhraseData
    {
        public int PhraseId { get; set; }

        public string PhraseText { get; set; }

        public int SizeInBytes { get; set; }

        public int MasterId { get; set; }
    }
}
