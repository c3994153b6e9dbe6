namespace PRINOZO.Fitting.Services.SelfCheck.Implementation
{
    public static class SelfCheckGradeExtensions
    {
        /// <summary>
        /// Parsing is case-sensitive and never throws. Null, empty or unknown text all yield
        /// Unknown.
        /// </summary>
        public static SelfCheckGrade ToSelfCheckGrade(this string stringVaule)
        {
            // Enum.TryParse also accepts numeric strings, so "1" parses to whichever member has
            // that value.
            if (System.Enum.TryParse(stringVaule, out SelfCheckGrade grade))
            {
                return grade;
            }
            return SelfCheckGrade.Unknown;
        }

        public static int ToPercent(this SelfCheckGrade selfCheckGrade)
        {
            // Each grade maps to one representative percent, so converting a percent to a grade
            // and back does not restore the original value.
            switch (selfCheckGrade)
            {
                case SelfCheckGrade.Bad:
                    return 0;
                case SelfCheckGrade.Okay:
                    return 50;
                case SelfCheckGrade.Good:
                    return 100;
                case SelfCheckGrade.Unknown:
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Converts a Percent to SelfCheckGrade, including the Unknown grade if percent is beyond the threshold. Thresholds are:
        /// 0 - UnkownLow - Bad
        /// 25 - Bad - okay
        /// 75 - Okay - Good
        /// 100 - Good - UnKnownHigh
        /// </summary>
        /// <param name="percent">The Percent to be converted to SelfCheckGrade</param>
        public static SelfCheckGrade FromPercent(this int percent)
        {
            // Negative values fall through every range to Unknown.
            if (percent >= 0 && percent < 25)
            {
                return SelfCheckGrade.Bad;
            }
            // Both 25 and 75 are included in Okay, so Good starts at 76.
            if (percent >= 25 && percent <= 75)
            {
                return SelfCheckGrade.Okay;
            }
            if (percent > 75 && percent <= 100)
            {
                return SelfCheckGrade.Good;
            }
            // Any value above 100 or below 0 ends here.
            return SelfCheckGrade.Unknown;
        }

        /// <summary>
        /// Checks to see if the SelfCheckGrade is acceptable (Good or Okay).
        /// </summary>
        /// <param name="selfCheckGrade">The SelfCheckGrade being tested.</param>
        public static bool IsAcceptable(this SelfCheckGrade selfCheckGrade)
        {
            return selfCheckGrade == SelfCheckGrade.Good || selfCheckGrade == SelfCheckGrade.Okay;
        }
    }
}
