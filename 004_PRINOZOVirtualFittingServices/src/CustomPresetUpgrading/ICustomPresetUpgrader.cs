using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Implementation;

namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading
{
    /// <summary>
    /// Provides methods for upgrading custom presets.
    /// </summary>
    public interface ICustomPresetUpgrader
    {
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
    }

    /// <summary>
    /// Provides a Factory method for retrieving a custom preset logical features upgrader for the current device.
    /// </summary>
    public interface ICustomPresetUpgraderFactory
    {
        /// <summary>
        /// Gets the upgrader for custom preset type.
        /// </summary>
        /// <param name="type">The type of custom preset to update.</param>
        /// <param name="liveDeviceMetadata">The current device's metadata.</param>
        /// <param name="logger">The active logger for the fitting session.</param>
        /// <param name="repo">The active data access repository.</param>
        /// <param name="preZurichUpgradeService">Temporary object for pre-Zurich custom preset upgrading until release backup data is available.</param>
        /// <param name="statelessEnvironmentsService">Instance of the Stateless Environments service, used for upgrading custom presets from pre-Zurich environments.</param>
        /// <returns>The ICustomPresetUpgrader for updating the preset between devices.</returns>
        ICustomPresetUpgrader GetUpgraderForCustomPresetType(CustomPresetType type, ILogicalFirmwareMetadata liveDeviceMetadata, ICategorizedLogger logger, RepositoryContainer repo, ZurichActivityBasedAdaptationPresetUpgrade preZurichUpgradeService = null, StatelessEnvironments.IStatelessEnvironmentsService statelessEnvironmentsService = null);
    }
}
