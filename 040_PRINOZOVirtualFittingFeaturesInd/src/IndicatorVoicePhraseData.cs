/*
 * Holds an indicator event, an optional preset index and its phrase, all set once by the
 * constructor and read-only afterwards.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators
{
    public class IndicatorVoicePhraseData
    {
        public IndicatorEvent IndicatorEvent { get; }
        public int? PresetIndex { get; }
        public IndicatorPhrase IndicatorPhrase { get; }

        public IndicatorVoicePhraseData(
            IndicatorEvent indicatorEvent,
            int? presetIndex,
            IndicatorPhrase indicatorPhrase)
        {
            IndicatorEvent = indicatorEvent;
            PresetIndex = presetIndex;
            IndicatorPhrase = indicatorPhrase;
        }
    }
}
