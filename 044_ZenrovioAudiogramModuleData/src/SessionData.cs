using System.Collections;

namespace Zenrovio.AudiogramModule.Data
{
    /// <summary>
    /// One audiogram session: its pure-tone and speech audiograms, in the order they were added,
    /// as DataConverter200 writes them into and reads them from a session record.
    /// </summary>
    public class SessionData
    {
        private readonly ArrayList _toneAudiograms = new ArrayList();
        private readonly ArrayList _speechAudiograms = new ArrayList();

        public void AddPureToneAudiogram(PureToneAudiogram audiogram)
        {
            _toneAudiograms.Add(audiogram);
        }

        public void AddSpeechAudiometryAudiogram(SpeechAudiometryAudiogram audiogram)
        {
            _speechAudiograms.Add(audiogram);
        }

        public ArrayList GetToneTHRAudiograms()
        {
            return ToneAudiograms<ToneTHRAudiogram>();
        }

        public ArrayList GetToneMCLAudiograms()
        {
            return ToneAudiograms<ToneMCLAudiogram>();
        }

        public ArrayList GetToneUCLAudiograms()
        {
            return ToneAudiograms<ToneUCLAudiogram>();
        }

        public ArrayList GetSpeechAudiometryAudiograms(SpeechAudiogramType type)
        {
            var list = new ArrayList();
            foreach (SpeechAudiometryAudiogram audiogram in _speechAudiograms)
            {
                if (audiogram.Type == type)
                {
                    list.Add(audiogram);
                }
            }

            return list;
        }

        /// <summary>
        /// The points of the first pure-tone audiogram of that type and side, or null when the
        /// session has none.
        /// </summary>
        public ArrayList GetPointsForToneCurve(PureToneAudiogramType type, Side side)
        {
            foreach (PureToneAudiogram audiogram in _toneAudiograms)
            {
                if (audiogram.CurveType == type && audiogram.Side == side)
                {
                    return audiogram.GetPoints();
                }
            }

            return null;
        }

        private ArrayList ToneAudiograms<T>() where T : PureToneAudiogram
        {
            var list = new ArrayList();
            foreach (PureToneAudiogram audiogram in _toneAudiograms)
            {
                if (audiogram is T)
                {
                    list.Add(audiogram);
                }
            }

            return list;
        }
    }
}
