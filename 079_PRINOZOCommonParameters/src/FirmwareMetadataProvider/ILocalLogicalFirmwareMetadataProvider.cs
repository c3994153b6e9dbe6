using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    /// <summary>
    /// A logical metadata provider that reads files from folders on this machine.
    /// </summary>
    public interface ILocalLogicalFirmwareMetadataProvider : ILogicalFirmwareMetadataProvider
    {
        string FirmwareMetadataDirectoryPath { get; }

        /// <summary>The folder that downloaded files are written to; null when there is none.</summary>
        string WritableFirmwareMetadataDirectoryPath { get; }

        bool IsSupportedFilePresent(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion);
    }
}
