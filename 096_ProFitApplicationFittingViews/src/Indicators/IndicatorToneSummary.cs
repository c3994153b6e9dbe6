
/*
 * Value type that bundles the file keys for an indicator tone and its pre-alert and post-alert
 * cues, plus whether each cue is active. Two summaries are equal only when all five values match.
 * The hash is built from the same five values, so equal summaries hash alike when used as
 * dictionary keys or in sets.
 */
namespace ProFit.Application.FittingViews.Indicators
{
    public struct IndicatorToneSummary
    {
        #region Properties
        public string IndicatorFileKey { get; set; }
        public string PreAlertCueFileKey { get; set; }
        public string PostAlertCueFileKey { get; set; }
        public bool PreAlertCueActive { get; set; }
        public bool PostAlertCueActive { get; set; }
        #endregion

        public IndicatorToneSummary(string indicatorFileKey, string preAlertCueFileKey, string postAlertCueFileKey, bool preAlertCueActive, bool postAlertCueActive)
        {
            IndicatorFileKey = indicatorFileKey;
            PreAlertCueFileKey = preAlertCueFileKey;
            PostAlertCueFileKey = postAlertCueFileKey;
            PreAlertCueActive = preAlertCueActive;
            PostAlertCueActive = postAlertCueActive;
        }

        public override bool Equals(object obj)
        {
            // Null or a boxed value of any other type gives false, which makes the cast below
            // always valid.
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            IndicatorToneSummary compare = (IndicatorToneSummary)obj;
            // String keys compare by value through ==, so two null keys count as a match.
            return compare.IndicatorFileKey == IndicatorFileKey
                && compare.PreAlertCueFileKey == PreAlertCueFileKey
                && compare.PostAlertCueFileKey == PostAlertCueFileKey
                && compare.PreAlertCueActive == PreAlertCueActive
                && compare.PostAlertCueActive == PostAlertCueActive;
        }

        public override int GetHashCode()
        {
            // Each step multiplies by 397 and then XORs in the next field, so the order of the
            // fields affects the result; null keys add 0, and overflow wraps by default. For
            // example, all keys null with both flags false gives 0.
            int hash = 0;
            hash = (hash * 397) ^ (IndicatorFileKey != null ? IndicatorFileKey.GetHashCode() : 0);
            hash = (hash * 397) ^ (PreAlertCueFileKey != null ? PreAlertCueFileKey.GetHashCode() : 0);
            hash = (hash * 397) ^ (PostAlertCueFileKey != null ? PostAlertCueFileKey.GetHashCode() : 0);
            hash = (hash * 397) ^ PreAlertCueActive.GetHashCode();
            hash = (hash * 397) ^ PostAlertCueActive.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Both operators go through Equals(object), so each comparison boxes the right-hand value.
        /// </summary>
        public static bool operator ==(IndicatorToneSummary its1, IndicatorToneSummary its2)
        {
            return its1.Equals(its2);
        }

        public static bool operator !=(IndicatorToneSummary its1, IndicatorToneSummary its2)
        {
            return !its1.Equals(its2);
        }
    }
}
