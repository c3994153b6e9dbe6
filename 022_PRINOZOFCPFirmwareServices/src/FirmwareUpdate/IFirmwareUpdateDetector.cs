/*
 * Finds firmware updates available for a device, either synchronously or asynchronously, and also
 * inherits the failure detection members of IFirmwareUpdateFailureDetector.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    public interface IFirmwareUpdateDetector : IFirmwareUpdateFailureDetector
    {
        IEnumerable<IFirmwareUpdater> GetAvailableFirmwareUpdates();
        Task<IEnumerable<IFirmwareUpdater>> GetAvailableFirmwareUpdatesAsync();
    }
}
