/*
 * Loads post-processor data from a firmware update folder through an injectable serializer and
 * directory service. The defaults are an encrypting XML serializer and the common directory
 * service.
 */
using PRINOZO.Common.Serialization;
using System.IO;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor
{
    public class PostProcessorDataProvider : IPostProcessorDataProvider
    {
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<PostProcessorData> _serializer;

        public PostProcessorDataProvider(
            ISerializer<PostProcessorData> serializer = null,
            IDirectoryService directoryService = null)
        {
            _directoryService = directoryService ?? DirectoryService.Common;
            _serializer = serializer ?? new XmlSerializer<PostProcessorData>().WithEncryption();
        }

        public IPostProcessorData Load(string protocolFirmwareUpdateFolder, string overrideFilename = null)
        {
            // overrideFilename, when given, replaces PostProcessorData.xml. The combined path is
            // then passed through FindEncryptedFilePath before deserializing, and there is no
            // existence check first.
            var filePath = Path.Combine(protocolFirmwareUpdateFolder, overrideFilename ?? PostProcessorData.DefaultFileName);
            filePath = _directoryService.FindEncryptedFilePath(filePath);

            return _serializer.DeserializeFromFile(filePath, _directoryService);
        }
    }
}
