/*
 * Holds default tone and speech levels for indicators as plain integers.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators
{
    public class IndicatorDefaultLevels
    {
        public int ToneLevel { get; set; }
        public int SpeechLevel { get; set; }
    }
}
