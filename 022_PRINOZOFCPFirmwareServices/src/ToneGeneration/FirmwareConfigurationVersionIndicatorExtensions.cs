using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public static class FirmwareConfigurationVersionIndicatorExtensions
    {
        /// <summary>
        /// Whether the configuration version has the second generation of volume-control indicators. None of the
        /// versions has them, and the V1 indicator factory builds the volume groups that every version has.
        /// </summary>
        public static bool SupportsGen2Indicators(this FirmwareConfigurationVersion firmwareConfigurationVersion) => false;

        /// <summary>
        /// Whether the configuration version has the third generation of indicators; as for the second, none of the
        /// versions has them.
        /// </summary>
        public static bool SupportsGen3Indicators(this FirmwareConfigurationVersion firmwareConfigurationVersion) => false;
    }
}
