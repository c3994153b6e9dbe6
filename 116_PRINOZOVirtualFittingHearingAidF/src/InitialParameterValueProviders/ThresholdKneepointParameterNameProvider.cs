using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    /// <summary>
    /// Names the threshold kneepoint parameters as the target match parameter identifier provider (004) names their
    /// gains: TK1..TK3 on the SSI platforms; on Piccolo, whose callers put the name in a memory context,
    /// ThresholdKneePoint1..3, with the slow compressor prefix where the firmware supports the new compressor.
    /// </summary>
    public class ThresholdKneepointParameterNameProvider : IThresholdKneepointParameterNameProvider
    {
        private readonly string _prefix;

        public ThresholdKneepointParameterNameProvider(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            if (!firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                _prefix = "TK";
            }
            else
            {
                _prefix = (firmwareConfigurationVersion.IsNewCompressorSupported ? "SlowCompressor" : string.Empty) + "ThresholdKneePoint";
            }
        }

        public string ThresholdKneepoint1ParameterName => _prefix + "1";

        public string ThresholdKneepoint2ParameterName => _prefix + "2";

        public string ThresholdKneepoint3ParameterName => _prefix + "3";
    }
}
