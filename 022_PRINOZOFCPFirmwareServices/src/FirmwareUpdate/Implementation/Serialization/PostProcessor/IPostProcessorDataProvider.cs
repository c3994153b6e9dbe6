/*
 * Loads post-processor data from a protocol firmware update folder; the override file name is
 * optional and defaults to null.
 */
using PRINOZO.Common.Serialization;
using System.IO;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor
{
    public interface IPostProcessorDataProvider
    {
        IPostProcessorData Load(string protocolFirmwareUpdateFolder, string overrideFilename = null);
    }
}
