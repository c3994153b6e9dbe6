namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading
{
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.ComponentFramework.Data;
    using System.Threading.Tasks;
    using PRINOZO.TeldeLia.Definition.ProductStructures;

    /// <summary>
    /// Extension methods for <see cref="ICustomPresetUpgradeService"/>.
    /// </summary>
    public static class CustomPresetUpgradingServiceExtensions
    {
        /// <summary>
        /// Determines if an Edge Mode custom preset upgrade is required.
        /// </summary>
        /// <param name="upgradeService">The upgrade service.</param>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The version of the custom preset</param>
        /// <param name="customPresetValues">The custom preset values.</param>
        /// <param name="presetParameterValues">The preset (parameter) values.</param>
        /// <param name="mhacKey">The mhac key.</param>
        /// <param name="edgeModeIntentIdentifier">Edge Mode Custom Preset's Intent Identifier</param>
        /// <param name="edgeModeAcousticEnvironmentIdentifier">Edge Mode Custom Preset's Acoustic Environment Identifier</param>
        /// <returns>True if upgrade is required; otherwise false.</returns>
        public static bool IsEdgeModeCustomPresetUpgradeRequired(this ICustomPresetUpgradeService upgradeService, ILogicalParameterInterfaceVersion customPresetLogicalParameterInterfaceVersion, DigitalInstrumentValues customPresetValues, DigitalInstrumentValues presetParameterValues, IMarketedHearingAidConfigurationKey mhacKey, int edgeModeIntentIdentifier, int edgeModeAcousticEnvironmentIdentifier)
        {
            // Edge Mode presets are identified by intent and acoustic environment, so the
            // environment and parent professional preset index are passed as null.
            return upgradeService.IsCustomPresetUpgradeRequired(
                customPresetLogicalParameterInterfaceVersion: customPresetLogicalParameterInterfaceVersion,
                customPresetValues: customPresetValues,
                customPresetType: CustomPresetType.EdgeMode,
                presetParameterValues: presetParameterValues,
                mhacKey: mhacKey,
                customPresetEnvironment: null,
                parentProfessionalPresetIndex: null,
                edgeModeIntentIdentifier: edgeModeIntentIdentifier,
                edgeModeAcousticEnvironmentIdentifier: edgeModeAcousticEnvironmentIdentifier);
        }

        /// <summary>
        /// Upgrades an Edge Mode custom preset.
        /// </summary>
        /// <param name="upgradeService">The upgrade service.</param>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The version of the custom preset</param>
        /// <param name="customPresetValues">The custom preset values.</param>
        /// <param name="presetParameterValues">The preset (parameter) values.</param>
        /// <param name="mhacKey">The mhac key.</param>
        /// <param name="edgeModeIntentIdentifier">Edge Mode Custom Preset's Intent Identifier</param>
        /// <param name="edgeModeAcousticEnvironmentIdentifier">Edge Mode Custom Preset's Acoustic Environment Identifier</param>
        /// <returns>The upgraded custom preset values.</returns>
        /// <exception cref="System.ArgumentNullException">Any of the required parameters is <c>null</c></exception>
        /// <exception cref="System.ArgumentException">No firmware mapping for the specified custom preset found</exception>
        /// <exception cref="System.InvalidOperationException">Firmware mapping is in invalid state</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Any of the parameter values of the converted firmware mapping is not supported</exception>
        public static Task<DigitalInstrumentValues> UpgradeEdgeModeCustomPresetAsync(this ICustomPresetUpgradeService upgradeService, ILogicalParameterInterfaceVersion customPresetLogicalParameterInterfaceVersion, DigitalInstrumentValues customPresetValues, DigitalInstrumentValues presetParameterValues, IMarketedHearingAidConfigurationKey mhacKey, int edgeModeIntentIdentifier, int edgeModeAcousticEnvironmentIdentifier)
        {
            // This uses the same argument set as IsEdgeModeCustomPresetUpgradeRequired, so a check
            // and an upgrade with equal inputs refer to the same preset.
            return upgradeService.UpgradeCustomPresetAsync(
                customPresetLogicalParameterInterfaceVersion: customPresetLogicalParameterInterfaceVersion,
                customPresetValues: customPresetValues,
                customPresetType: CustomPresetType.EdgeMode,
                presetParameterValues: presetParameterValues,
                mhacKey: mhacKey,
                customPresetEnvironment: null,
                parentProfessionalPresetIndex: null,
                edgeModeIntentIdentifier: edgeModeIntentIdentifier,
                edgeModeAcousticEnvironmentIdentifier: edgeModeAcousticEnvironmentIdentifier);
        }

        /// <summary>
        /// Determines if an environment custom preset upgrade is required.
        /// </summary>
        /// <param name="upgradeService">The upgrade service.</param>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The version of the custom preset</param>
        /// <param name="customPresetValues">The custom preset values.</param>
        /// <param name="presetParameterValues">The preset (parameter) values.</param>
        /// <param name="mhacKey">The mhac key.</param>
        /// <param name="customPresetEnvironment">The custom preset environment.</param>
        /// <returns>True if upgrade is required; otherwise false.</returns>
        public static bool IsEnvironmentCustomPresetUpgradeRequired(this ICustomPresetUpgradeService upgradeService, ILogicalParameterInterfaceVersion customPresetLogicalParameterInterfaceVersion, DigitalInstrumentValues customPresetValues, DigitalInstrumentValues presetParameterValues, IMarketedHearingAidConfigurationKey mhacKey, int customPresetEnvironment)
        {
            // Environmental presets are keyed by environment alone; there is no parent
            // professional preset, and the Edge Mode identifiers do not apply.
            return upgradeService.IsCustomPresetUpgradeRequired(
                customPresetLogicalParameterInterfaceVersion: customPresetLogicalParameterInterfaceVersion,
                customPresetValues: customPresetValues,
                customPresetType: CustomPresetType.Environmental,
                presetParameterValues: presetParameterValues,
                mhacKey: mhacKey,
                customPresetEnvironment: customPresetEnvironment,
                parentProfessionalPresetIndex: null,
                edgeModeIntentIdentifier: null,
                edgeModeAcousticEnvironmentIdentifier: null);
        }

        /// <summary>
        /// Upgrades an environment custom preset.
        /// </summary>
        /// <param name="upgradeService">The upgrade service.</param>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The version of the custom preset</param>
        /// <param name="customPresetValues">The custom preset values.</param>
        /// <param name="presetParameterValues">The preset (parameter) values.</param>
        /// <param name="mhacKey">The mhac key.</param>
        /// <param name="customPresetEnvironment">The custom preset environment.</param>
        /// <returns>The upgraded custom preset values.</returns>
        /// <exception cref="System.ArgumentNullException">Any of the required parameters is <c>null</c></exception>
        /// <exception cref="System.ArgumentException">No firmware mapping for the specified custom preset found</exception>
        /// <exception cref="System.InvalidOperationException">Firmware mapping is in invalid state</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Any of the parameter values of the converted firmware mapping is not supported</exception>
        public static Task<DigitalInstrumentValues> UpgradeEnvironmentCustomPresetAsync(this ICustomPresetUpgradeService upgradeService, ILogicalParameterInterfaceVersion customPresetLogicalParameterInterfaceVersion, DigitalInstrumentValues customPresetValues, DigitalInstrumentValues presetParameterValues, IMarketedHearingAidConfigurationKey mhacKey, int customPresetEnvironment)
        {
            // This mirrors IsEnvironmentCustomPresetUpgradeRequired with the same nulls, so the
            // check and the upgrade address the same preset kind.
            return upgradeService.UpgradeCustomPresetAsync(
                customPresetLogicalParameterInterfaceVersion: customPresetLogicalParameterInterfaceVersion,
                customPresetValues: customPresetValues,
                customPresetType: CustomPresetType.Environmental,
                presetParameterValues: presetParameterValues,
                mhacKey: mhacKey,
                customPresetEnvironment: customPresetEnvironment,
                parentProfessionalPresetIndex: null,
                edgeModeIntentIdentifier: null,
                edgeModeAcousticEnvironmentIdentifier: null);
        }

        /// <summary>
        /// Determines if an standard custom preset upgrade is required.
        /// </summary>
        /// <param name="upgradeService">The upgrade service.</param>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The version of the custom preset</param>
        /// <param name="customPresetValues">The custom preset values.</param>
        /// <param name="presetParameterValues">The preset (parameter) values.</param>
        /// <param name="mhacKey">The mhac key.</param>
        /// <param name="customPresetEnvironment">The custom preset environment.</param>
        /// <param name="parentProfessionalPresetIndex">The parent professional preset index.</param>
        /// <returns>True if upgrade is required; otherwise false.</returns>
        public static bool IsStandardCustomPresetUpgradeRequired(this ICustomPresetUpgradeService upgradeService, ILogicalParameterInterfaceVersion customPresetLogicalParameterInterfaceVersion, DigitalInstrumentValues customPresetValues, DigitalInstrumentValues presetParameterValues, IMarketedHearingAidConfigurationKey mhacKey, int customPresetEnvironment, int parentProfessionalPresetIndex)
        {
            // Standard presets are the only kind that pass both an environment and a parent
            // professional preset index. The Edge Mode identifiers stay null.
            return upgradeService.IsCustomPresetUpgradeRequired(
                customPresetLogicalParameterInterfaceVersion: customPresetLogicalParameterInterfaceVersion,
                customPresetValues: customPresetValues,
                customPresetType: CustomPresetType.Standard,
                presetParameterValues: presetParameterValues,
                mhacKey: mhacKey,
                customPresetEnvironment: customPresetEnvironment,
                parentProfessionalPresetIndex: parentProfessionalPresetIndex,
                edgeModeIntentIdentifier: null,
                edgeModeAcousticEnvironmentIdentifier: null);
        }

        /// <summary>
        /// Upgrades an standard custom preset.
        /// </summary>
        /// <param name="upgradeService">The upgrade service.</param>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The version of the custom preset</param>
        /// <param name="customPresetValues">The custom preset values.</param>
        /// <param name="presetParameterValues">The preset (parameter) values.</param>
        /// <param name="mhacKey">The mhac key.</param>
        /// <param name="customPresetEnvironment">The custom preset environment.</param>
        /// <param name="parentProfessionalPresetIndex">The parent professional preset index.</param>
        /// <returns>The upgraded custom preset values.</returns>
        /// <exception cref="System.ArgumentNullException">Any of the required parameters is <c>null</c></exception>
        /// <exception cref="System.ArgumentException">No firmware mapping for the specified custom preset found</exception>
        /// <exception cref="System.InvalidOperationException">Firmware mapping is in invalid state</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Any of the parameter values of the converted firmware mapping is not supported</exception>
        public static Task<DigitalInstrumentValues> UpgradeStandardCustomPresetAsync(this ICustomPresetUpgradeService upgradeService, ILogicalParameterInterfaceVersion customPresetLogicalParameterInterfaceVersion, DigitalInstrumentValues customPresetValues, DigitalInstrumentValues presetParameterValues, IMarketedHearingAidConfigurationKey mhacKey, int customPresetEnvironment, int parentProfessionalPresetIndex)
        {
            // These arguments match IsStandardCustomPresetUpgradeRequired, so a preset that this
            // method reports as needing an upgrade is upgraded with the same keys.
            return upgradeService.UpgradeCustomPresetAsync(
                customPresetLogicalParameterInterfaceVersion: customPresetLogicalParameterInterfaceVersion,
                customPresetValues: customPresetValues,
                customPresetType: CustomPresetType.Standard,
                presetParameterValues: presetParameterValues,
                mhacKey: mhacKey,
                customPresetEnvironment: customPresetEnvironment,
                parentProfessionalPresetIndex: parentProfessionalPresetIndex,
                edgeModeIntentIdentifier: null,
                edgeModeAcousticEnvironmentIdentifier: null);
        }
    }
}
