using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.DataAccess;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Provides configuration for firmware.
    /// </summary>
    [HiCoreData]
    public interface IFirmwareConfigurationDataProvider
    {
        /// <summary>
        /// Gets the default firmware configuration for a specific simulation.
        /// </summary>
        /// <param name="hearingAidConfigurationId">The  hearing aid configuration identifier.</param>
        /// <returns>
        /// Default firmware configuration for the specified hearing aid configuration id
        /// </returns>
        FirmwareConfigDataRecord GetDefaultFirmwareConfigurationForSimulation(int hearingAidConfigurationId);

        /// <summary>
        /// Gets all firmware configurations mapped to hearing aid configuration.
        /// </summary>
        /// <param name="hearingAidConfigurationId">The hearing aid configuration identifier.</param>
        /// <returns>
        /// All firmware configurations for the specified hearing aid configuration id
        /// </returns>
        ICollection<FirmwareConfigDataRecord> GetAllFirmwareConfigurationsMappedToHearingAidConfiguration(int hearingAidConfigurationId);
    }
}
