/*
 * Reads the firmware update paths found under a protocol data directory.
 */
using PRINOZO.Common.Serialization;
using System.IO;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths
{
    public interface IFirmwareUpdatePathProvider
    {
        FirmwareUpdatePaths GetUpdatePaths(string protocolDataDirectory);
    }
}
