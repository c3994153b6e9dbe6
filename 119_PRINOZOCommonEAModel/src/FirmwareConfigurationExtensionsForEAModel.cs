using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Common.EAModel
{
    public static class FirmwareConfigurationExtensionsForEAModel
    {
        /// <summary>
        /// True for firmware platforms at or after Lamarr in the platform ordering used by IsAtLeast.
        /// </summary>
        public static bool SupportsFourSegmentEAModel(this FirmwareConfigurationVersion fwConfig)
        {
            return fwConfig.FirmwarePlatform.IsAtLeast(FirmwarePlatform.Lamarr);
        }
    }
}
