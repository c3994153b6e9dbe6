/*
 * Maps the view-level hearing aid test mode to the test mode enumeration used by the ANSI test
 * service.
 */
namespace ProFit.Application.FittingViews.HearingAidTest
{
    public static class HearingAidTestModeExtensions
    {
        public static PRINOZO.Fitting.Services.AnsiTest.TestMode ToTestMode(this HearingAidTestMode hearingAidTestMode)
        {
            // Only FullOnGain, UserGain and ReferenceTestGain have a counterpart. Any other value,
            // such as Default or Mixed, throws ArgumentException.
            switch (hearingAidTestMode)
            {
                case HearingAidTestMode.FullOnGain:
                    return PRINOZO.Fitting.Services.AnsiTest.TestMode.FullOnGain;
                case HearingAidTestMode.UserGain:
                    return PRINOZO.Fitting.Services.AnsiTest.TestMode.UserGain;
                case HearingAidTestMode.ReferenceTestGain:
                    return PRINOZO.Fitting.Services.AnsiTest.TestMode.ReferenceTestGain;
                default:
                    throw new System.ArgumentException("Unable to convert " + hearingAidTestMode + " to TestMode.");
            }
        }
    }
}
