/*
 * Asynchronously reports whether a firmware update is judged to have failed.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate;

public interface IFirmwareUpdateFailureDetector
{
    Task<bool> IsFailedFirmwareUpdateAsync();
}
