namespace Zenrovio.AudiogramModule.Data
{
    /// <summary>The result of a speech test: levels in dB, the score in percent and the word count.</summary>
    public class SpeechPoint
    {
        public short Intensity1 { get; set; }
        public short Intensity2 { get; set; }
        public short ScorePct { get; set; }
        public short Words { get; set; }
    }
}
