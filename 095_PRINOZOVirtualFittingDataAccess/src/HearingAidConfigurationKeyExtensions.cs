using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Looks up the firmware configuration and logical parameter interface versions of a hearing aid
    /// configuration in the repositories.
    /// </summary>
    public static class HearingAidConfigurationKeyExtensions
    {
        /// <summary>
        /// The default firmware configuration for simulation, or null when the configuration has none.
        /// </summary>
        public static FirmwareConfigurationVersion GetDefaultFirmwareConfigurationVersion(this IHearingAidConfigurationKey hearingAidConfigurationKey,
            RepositoryContainer dataAccess)
        {
            return dataAccess.GetRepositoryOrThrowIfMissing<IFirmwareConfigurationDataProvider>()
                .GetDefaultFirmwareConfigurationForSimulation(hearingAidConfigurationKey.HearingAidConfigurationId)?.FirmwareConfiguration;
        }

        /// <summary>
        /// The firmware configurations mapped to the hearing aid configuration (097's product selection offers them).
        /// </summary>
        public static IReadOnlyList<FirmwareConfigurationVersion> GetMappedFirmwareConfigurationVersions(this IHearingAidConfigurationKey hearingAidConfigurationKey,
            RepositoryContainer dataAccess)
        {
            return dataAccess.GetRepositoryOrThrowIfMissing<IFirmwareConfigurationDataProvider>()
                .GetAllFirmwareConfigurationsMappedToHearingAidConfiguration(hearingAidConfigurationKey.HearingAidConfigurationId)
                .Select(record => record.FirmwareConfiguration).ToList();
        }

        /// <summary>
        /// The highest logical parameter interface version supported with the firmware configuration,
        /// or null when none is mapped.
        /// </summary>
        public static ILogicalParameterInterfaceVersion GetLogicalParameterInterfaceVersionWithFirmwareConfig(this IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion, RepositoryContainer dataAccess)
        {
            return dataAccess.GetRepositoryOrThrowIfMissing<ILogicalParameterInterfaceVersionDataProvider>()
                .GetLogicalParameterInterfaceVersionDataWithFirmwareConfig(hearingAidConfigurationKey.HearingAidConfigurationId, firmwareConfigurationVersion.ToString())
                ?.LogicalParameterInterfaceVersion;
        }
    }
}
