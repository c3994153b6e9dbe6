using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    /// <summary>
    /// Additional configuration options for the DFU process.
    /// </summary>
    public class DeviceFirmwareUpdateConfiguration
    {
        /// <summary>
        /// Gets or sets a value indicating if parameter script generation should be done in this operation and what
        /// directory.
        /// </summary>
        public string ParameterScriptLogFileDirectory { get; set; }

        /// <summary>
        /// Gets or sets the prefix for the log file generated if enabled.
        /// </summary>
        public string ParameterScriptLogPrefix { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the FW Melverex overrides the Melverex migration targets and preserves all
        /// parameters.
        /// </summary>
        public bool OverrideMelverexMigrationTargetsAndPreserveAllParameters { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the differential DFU should be selected over the incremental FWI when
        /// both are options.
        /// </summary>
        public bool PreferDifferentialDfuToIncrementalWhenBothAreAnOption { get; set; }

        /// <summary>
        /// Gets or sets the manual difference bit stream data provider to be used if available.
        /// </summary>
        public IDifferentialDfuBitStreamDataProvider ManualDifferenceBitstreamDataProvider { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if parameter script generation should always occur before a DFU attempt, or
        /// if it should be generated for the designated bitstream candidate.
        /// </summary>
        public bool AlwaysGenerateParameterScriptPackageData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the differential DFU generation service will be enabled (if the
        /// target firmware enables it.)
        /// </summary>
        public bool EnableDifferentialDfuBitstreamGeneration { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether a FWI bitstream result or a differential script bitstream input must
        /// have a matching incremental ID that corresponds to the current firmware version on the device.
        /// </summary>
        public bool RequireDifferenceFilesToHaveMatchingIncrementalId { get; set; } = true;

        /// <summary>
        /// Overrides the base to return a human readable log summary of this
        /// configuration.
        /// </summary>
        /// <returns>This configuration formatted for logging.</returns>
        public override string ToString()
        {
            // Only four options are logged; the bitstream provider, generation and incremental-ID
            // flags are left out of this summary.
            return $"Parameter script log path: {this.ParameterScriptLogFileDirectory}, " +
                   $"Prefix: {this.ParameterScriptLogPrefix}, " +
                   $"Preserve all parameters and override Melverex: {this.OverrideMelverexMigrationTargetsAndPreserveAllParameters}, " +
                   $"Prefer differential DFU: {this.PreferDifferentialDfuToIncrementalWhenBothAreAnOption}";
        }
    }
}
