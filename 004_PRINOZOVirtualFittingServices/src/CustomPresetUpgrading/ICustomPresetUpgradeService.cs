using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading
{
    /// <summary>
    /// Provides the enumeration indicating the type of custom preset.
    /// </summary>
    public enum CustomPresetType
    {
        /// <summary>
        /// Indicates EdgeMode preset.
        /// </summary>
        EdgeMode,

        /// <summary>
        /// Indicates Environmental preset.
        /// </summary>
        Environmental,

        /// <summary>
        /// Indicates Standard preset.
        /// </summary>
        Standard
    }

    /// <summary>
    /// Provides methods for upgrading custom presets.
    /// </summary>
    public interface ICustomPresetUpgradeService : ICustomPresetUpgrader, IVirtualFittingService
    {
        /// <summary>
        /// Upgrades the custom preset passed to be compatible with the custom preset format of the current live device.
        /// </summary>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The custom preset logical parameter interface version.</param>
        /// <param name="customPresetValues">The custom preset values to be upgraded.</param>
        /// <param name="customPresetType">The custom preset type.</param>
        /// <param name="presetParameterValues">The preset parameter values from the device.</param>
        /// <param name="mhacKey">The Marketed Hearing Aid configuration key for the device.</param>
        /// <param name="customPresetEnvironment">Environment of the custom preset.</param>
        /// <param name="parentProfessionalPresetIndex">The parent professional preset installed for the user control.</param>
        /// <param name="edgeModeIntentIdentifier">The edge mode intent identifier.</param>
        /// <param name="edgeModeAcousticEnvironmentIdentifier">The edge mode environment identifier.</param>
        /// <returns>A task that represents the asynchronous custom preset upgrade operation. The task result contains the upgraded custom preset values.</returns>
        Task<DigitalInstrumentValues> UpgradeCustomPresetAsync(ILogicalParameterInterfaceVersion customPresetLogicalParameterInterfaceVersion, DigitalInstrumentValues customPresetValues, CustomPresetType customPresetType, DigitalInstrumentValues presetParameterValues, IMarketedHearingAidConfigurationKey mhacKey, int? customPresetEnvironment = null, int? parentProfessionalPresetIndex = null, int? edgeModeIntentIdentifier = null, int? edgeModeAcousticEnvironmentIdentifier = null);

        /// <summary>
        /// Check if an upgrade is required.
        /// </summary>
        /// <param name="customPresetLogicalParameterInterfaceVersion">The custom preset logical parameter interface version.</param>
        /// <param name="customPresetValues">The custom preset values to be upgraded.</param>
        /// <param name="customPresetType">The type of the custom preset.</param>
        /// <param name="presetParameterValues">The preset parameter values from the device.</param>
        /// <param name="mhacKey">The Marketed Hearing Aid configuration key for the device.</param>
        /// <param name="customPresetEnvironment">Environment of the custom preset.</param>
        /// <param name="parentProfessionalPresetIndex">The parent professional preset installed for the user control.</param>
        /// <param name="edgeModeIntentIdentifier">The edge mode intent identifier.</param>
        /// <param name="edgeModeAcousticEnvironmentIdentifier">The edge mode environment identifier.</param>
        /// <returns>true if an upgrade is needed, false otherwise.</returns>
        bool IsCustomPresetUpgradeRequired(ILogicalParameterInterfaceVersion customPresetLogicalParameterInterfaceVersion, DigitalInstrumentValues customPresetValues, CustomPresetType customPresetType, DigitalInstrumentValues presetParameterValues, IMarketedHearingAidConfigurationKey mhacKey, int? customPresetEnvironment = null, int? parentProfessionalPresetIndex = null, int? edgeModeIntentIdentifier = null, int? edgeModeAcousticEnvironmentIdentifier = null);

        /// <summary>
        /// Gets the required preset parameters for the upgrader service.
        /// </summary>
        /// <param name="mhacKey">The Marketed Hearing Aid configuration key for the device.</param>
        /// <returns>A list of the required parameter identifiers.</returns>
        IReadOnlyList<ParameterIdentifier> GetRequiredPresetParameterIdentifiers(IMarketedHearingAidConfigurationKey mhacKey);
    }
}
