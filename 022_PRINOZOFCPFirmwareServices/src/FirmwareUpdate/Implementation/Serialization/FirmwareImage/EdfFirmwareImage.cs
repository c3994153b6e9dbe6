/*
 * Builds an object file by loading exactly two EDF files named in the image entry and merging each
 * into one result with Add. Any other file count is rejected before a file is read.
 */
namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Common.Parameters.MemoryModel;
    using FirmwareServices.Shared.ModuleLoading.Edf;

    // Parser for firmware binaries that have the same structure as the open interface OTA loads
    public class EdfFirmwareImage : FirmwareImage
    {
        public EdfFirmwareImage(string dataDirectory, Common.Serialization.IDirectoryService directoryService,
            FirmwareImageEntity deserializedFirmwareImage, Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
            : base(dataDirectory, directoryService, deserializedFirmwareImage, memoryBankProperties)
        {
        }

        public override Task<IObjectFile> GetImageAsync()
        {
            // Zero, one or three or more files all throw InvalidOperationException here, so
            // nothing is loaded for a malformed entry.
            if (ImageEntity.Files.Length != 2)
            {
                throw new InvalidOperationException(
                    FormattableString.Invariant($"Cannot parse a firmware image with {ImageEntity.Files.Length} EDF files."));
            }

            IObjectFile result = new ObjectFile(MemoryBankProperties);

            foreach (var fileEntry in ImageEntity.Files)
            {
                // Paths go through DataPath, so each is resolved under the data directory and
                // through the encrypted-file lookup.
                result.Add(EdfFile.LoadFromFile(DataPath(fileEntry.Path), MemoryBankProperties));
            }

            return Task.FromResult(result);
        }
    }
}
