using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public static class FirmwareConfigurationVersionIndicatorExtensions
    {
        /// <summary>
        /// Whether the configuration version has the second generation of volume-control indicators. No file of this
        /// source gives the versions that have them, so none does, and the V1 indicator factory builds the volume
        /// groups that every version has.
        /// </summary>
        public static bool SupportsGen2Indicators(this FirmwareConfigurationVersion firmwareConfigurationVersion) => false;

        /// <summary>
        /// Whether the configuration version has the third generation of indicators; as for the second, no file gives
        /// the versions, so none does.
        /// </summary>
        public static bool SupportsGen3Indicators(this FirmwareConfigurationVersion firmwareConfigurationVersion) => false;
    }
}
