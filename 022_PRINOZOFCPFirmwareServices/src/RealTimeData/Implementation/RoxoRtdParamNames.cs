/*
 * Names under which the Roxo reader stores each decoded parameter group; callers look values up
 * with these names. The fields are static and not readonly, so assigning one changes the key for
 * every later read.
 */
namespace PRINOZO.FCP.FirmwareServices.RealTimeData.Implementation
{
    public class RoxoRtdParamNames
    {
        public static string BandLevels = "BandLevels";
        public static string GainsPerChannel = "GainsPerChannel";
        public static string BroadbandInputLevel = "BroadbandInputLevel";
        public static string ExpansionFlags = "ExpansionFlags";
        public static string DirectionalityWeighting = "DirectionalityWeighting";
        public static string NoiseDetected = "NoiseDetected";
        public static string AdaptationGainPerChannel = "AdaptationGainPerChannel";
        public static string EstimatedInputLevel = "EstimatedInputLevel";
        public static string SpeechNoiseDetected = "SpeechNoiseDetected";
    }
}
