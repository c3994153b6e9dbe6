/*
 * Merges the load-operation images for several image ids into a single object file built from the
 * given memory-bank properties.
 */
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile
{
    public static class FwiFileAdapterExtensions
    {
        public static async Task<IObjectFile> GetLoadOperationImagesAsync(this IFwiFileAdapter adapter, IReadOnlyList<string> imageIds, IFirmwareImageKeyProvider imageKeyProvider, IDictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
        {
            IObjectFile result = new ObjectFile(memoryBankProperties);
            // Ids with no load operation are skipped without error, and the rest are processed in
            // the order given; an empty list yields an empty object file.
            var targetImages = imageIds.Where(adapter.ContainsLoadOperation).ToList();
            foreach (var imageId in targetImages)
            {
                var imageObjectFile = await adapter.GetLoadOperationImageAsync(imageId).ConfigureAwait(false);
                result.Add(imageObjectFile);
            }
            return result;
        }
    }
}
