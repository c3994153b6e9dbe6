namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    /// <summary>
    /// Represents application package parcelization configuration options.
    /// </summary>
    public class PackageParcelizationConfiguration
    {
        /// <summary>
        /// Gets a value indicating whether extended application packages with differential data shall be parcelized during <see cref="DfuParcelsForPackageBuilder"/> parcelization when they are provided.
        /// </summary>
        /// <remarks>
        /// If device does not support extended packages (version less than IP4 R1.4), this setting is ignored. \n
        /// Defaults to true.
        /// </remarks>
        public bool AllowDifferentialDfuIfAvailable { get; set; } = true;

        /// <summary>
        /// Gets a value indicating whether the packages should be retransmitted from start
        /// if the firmware indicated that it is resuming an interrupted differential DFU package on a firmware running in a version which has a differential DFU progress detection bug (Zurich P3-10606).
        /// If a differential DFU is retransmitted from scratch on a firmware running in a version with the Zurich bug this will cause the client to freeze.
        /// </summary>
        /// <remarks>
        /// Defaults to true.
        /// </remarks>
        public bool EnableAutomaticIncrementalFallbackWhenResumingOnFirmwareWithDifferentialBug { get; set; } = true;

    }
}
