namespace Zenrovio.AudiogramModule.Data
{
    /// <summary>A speech test result: its kind, how it was measured and its single point.</summary>
    public class SpeechAudiometryAudiogram
    {
        private SpeechPoint _point;

        public SpeechAudiometryAudiogram(SpeechAudiogramType type, MeasuringCondition measCond)
        {
            Type = type;
            MeasCond = measCond;
        }

        public SpeechAudiogramType Type { get; }

        public MeasuringCondition MeasCond { get; }

        /// <summary>A speech audiogram holds one point; adding another replaces it.</summary>
        public void AddPoint(SpeechPoint point)
        {
            _point = point;
        }

        public SpeechPoint GetPoint()
        {
            return _point;
        }
    }
}
