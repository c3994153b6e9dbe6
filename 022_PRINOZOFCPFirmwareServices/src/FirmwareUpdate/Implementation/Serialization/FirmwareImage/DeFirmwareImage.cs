/*
 * Builds one object file from DE-format binaries by cutting byte ranges out of each listed file
 * and placing them all in the EEPROM bank. Each file is parsed into raw bytes, and each of its
 * segment entries copies a source range into its own buffer tagged with a destination address.
 * Segments of files flagged for the decryption module are wrapped as decryptable. An optional boot
 * byte address is turned into a word-based entry point.
 */
namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Common.Parameters.MemoryModel;
    using DecryptionModule;

    // Parser for firmware binaries that contain the product DE firmware binary
    public class DeFirmwareImage : FirmwareImage
    {
        public DeFirmwareImage(string dataDirectory, Common.Serialization.IDirectoryService directoryService,
            FirmwareImageEntity deserializedFirmwareImage, Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
            : base(dataDirectory, directoryService, deserializedFirmwareImage, memoryBankProperties)
        {
        }

        public override Task<IObjectFile> GetImageAsync()
        {
            IObjectFile result = new ObjectFile(MemoryBankProperties);

            // for now, only supports the Eeprom as the destination, this may/will change in the future
            BufferSegmentCollection segments;
            // The collection kind is chosen once for the whole image, so if even one file is
            // flagged, segments from unflagged files also go into the decryptable collection.
            if (ImageEntity.Files.Any((x) => x.RequiresDecryptionModule))
            {
                segments = new DecryptableBufferSegmentCollection();
            }
            else
            {
                segments = new BufferSegmentCollection();
            }

            foreach (FirmwareImageFileEntity fileInput in ImageEntity.Files)
            {
                byte[] fileBytes = FirmwareServices.Shared.ModuleLoading.Edf.DeFile.ParseFile(DataPath(fileInput.Path));

                foreach (FirmwareImageFileSegmentEntity deSegment in fileInput.DeSegments)
                {
                    byte[] segmentBuffer = new byte[deSegment.SourceByteCount];
                    // Array.Copy throws if the source range runs past the parsed file; for
                    // example, address 16 with count 32 needs at least 48 bytes and fills buffer
                    // indexes 0 to 31.
                    System.Array.Copy(fileBytes, deSegment.SourceByteAddress, segmentBuffer, 0, segmentBuffer.Length);
                    if (fileInput.RequiresDecryptionModule)
                    {
                        // The destination byte count is passed separately from the buffer, so the
                        // written size can differ from the copied source size.
                        segments.Add(new DecryptableBufferSegment(deSegment.DestinationByteAddress, segmentBuffer,
                            deSegment.DestinationByteCount), true);
                    }
                    else
                    {
                        segments.Add(new BufferSegment(deSegment.DestinationByteAddress, segmentBuffer, false), true);
                    }
                }
            }

            result.ReplaceBufferSegments(MemoryIdentifier.Eeprom, segments);

            if (ImageEntity.BootByteAddress.HasValue)
            {
                // The byte address is divided by the EEPROM word size with integer division; for
                // example, byte address 1024 with 2-byte words gives entry point 512.
                result.EntryPoint = (uint) ImageEntity.BootByteAddress.Value / MemoryBankProperties[MemoryIdentifier.Eeprom].WordSizeInBytes;
            }

            return Task.FromResult(result);
        }
    }
}
