/*
 * Offers the firmware versions available to load, the style and build options for a version, and a
 * loader for one chosen version, style and build; the option lists feed that loader request.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IFirmwareLoaderFactory
    {
        Task<IEnumerable<FirmwareVersion>> GetAvailableFirmwareVersionsAsync();
        Task<IEnumerable<string>> GetStyleOptionsAsync(FirmwareVersion firmwareVersion);
        Task<IEnumerable<string>> GetBuildOptionsAsync(FirmwareVersion firmwareVersion);

        Task<IFirmwareLoader> GetFirmwareLoaderAsync(FirmwareVersion firmwareVersion, string style, string build);
    }
}
