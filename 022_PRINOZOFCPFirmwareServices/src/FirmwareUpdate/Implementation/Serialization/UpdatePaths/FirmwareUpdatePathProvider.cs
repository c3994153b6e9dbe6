/*
 * Loads the firmware update path table from a protocol data directory through an injectable
 * serializer, by default an encrypting XML serializer.
 */
using PRINOZO.Common.Serialization;
using System.IO;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths
{
    public class FirmwareUpdatePathProvider : IFirmwareUpdatePathProvider
    {
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<FirmwareUpdatePaths> _serializer;

        public FirmwareUpdatePathProvider(
            ISerializer<FirmwareUpdatePaths> serializer = null,
            IDirectoryService directoryService = null)

        {
            _directoryService = directoryService ?? DirectoryService.Common;
            _serializer = serializer ?? new XmlSerializer<FirmwareUpdatePaths>().WithEncryption();
        }

        public FirmwareUpdatePaths GetUpdatePaths(string protocolDataDirectory)
        {
            // The file name is always FirmwareUpdatePaths.xml, and the combined path goes straight
            // to the serializer.
            var path = Path.Combine(protocolDataDirectory, FirmwareUpdatePaths.DefaultFileName);
            return _serializer.DeserializeFromFile(path, _directoryService);
        }
    }
}
