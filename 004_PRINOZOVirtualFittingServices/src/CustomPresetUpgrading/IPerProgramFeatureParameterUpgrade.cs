using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading
{
    /// <summary>
    /// Provides for a common Interface for logic to upgrade a single feature for backwards-
    /// compatibility; this object uses the current set active preset information to determine
    /// the original preset value and upgrade the feature to the current device compliance.
    /// </summary>
    public interface IPerProgramFeatureParameterUpgrade
    {
        /// <summary>
        /// Gets the collection of Parameters required for this object to upgrade a single feature
        /// of the active preset.
        /// </summary>
        IReadOnlyCollection<ParameterIdentifier> RequiredParameterValues { get; }

        /// <summary>
        /// Checks if the source firmware configuration version (representing the the customer's device
        /// and the device at which the preset originated).
        /// </summary>
        /// <param name="firmwareConfigurationVersion">The source device's F/W model number.</param>
        /// <returns>A value indicating whether the custom preset can be upgraded to the ConfigurationVersion of the current device</returns>
        bool IsSourceDeviceFirmwareConfigurationVersionSupported(FirmwareConfigurationVersion firmwareConfigurationVersion);

        /// <summary>
        /// Provides the complete collection of parameters that need to be upgraded from old custom preset
        /// to new custom preset
        /// </summary>
        /// <param name="valuesToUpgrade">The old custom presets with required features to upgrade</param>
        /// <returns>The new set of parameters for the upgraded custom preset</returns>
        DigitalInstrumentValues GetFeatureUpgradeParameterValues(DigitalInstrumentValues valuesToUpgrade);
    }
}
