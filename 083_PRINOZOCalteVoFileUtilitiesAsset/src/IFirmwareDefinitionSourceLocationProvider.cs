namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    /// <summary>
    /// Interface defining behavior necessary to provide a valid source location for firmware releases
    /// </summary>
    public interface IFirmwareDefinitionSourceLocationProvider
    {
        /// <summary>
        /// The path to the T3 firmware definitions
        /// </summary>
        string T3FirmwarePath { get; }

        /// <summary>
        /// The path to the latest legacy definitions
        /// </summary>
        /// <returns>The path to the latest legacy definitions</returns>
        string GetLatestLegacyFirmwareVersionPath();
    }
}
