using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.FirmwareServices.FirmwareVersionProvider
{
    /// <summary>
    /// Reads the version of the firmware running on the device.
    /// </summary>
    public interface IFirmwareVersionProvider
    {
        Task<FirmwareVersion> GetFirmwareVersionAsync();
    }
}
