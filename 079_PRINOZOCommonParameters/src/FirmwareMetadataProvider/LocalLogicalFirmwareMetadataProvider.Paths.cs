using System.IO;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    public partial class LocalLogicalFirmwareMetadataProvider
    {
        /// <summary>
        /// The file of that name and extension in the writable folder (where downloaded files go)
        /// when it is there, else in the installed folder; null when neither folder holds it.
        /// </summary>
        private string GetMetadataFilePath(string fileName, string fileExtension)
        {
            foreach (var directory in new[] { WritableFirmwareMetadataDirectoryPath, FirmwareMetadataDirectoryPath })
            {
                if (string.IsNullOrWhiteSpace(directory))
                {
                    continue;
                }

                var filePath = Path.Combine(directory, fileName + fileExtension);
                if (_directoryService.FileExists(filePath))
                {
                    return filePath;
                }
            }

            return null;
        }
    }
}
