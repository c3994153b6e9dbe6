/*
 * Wraps parsed FWI file entities and turns one named image into an object file of memory-bank
 * buffers. The constructor rewrites certain Bluetooth and NFMI target memory names in the entities
 * in place, so later lookups by MemoryIdentifier name match. GetLoadOperationImageAsync finds the
 * image, checks that all its segments target a single bank, and fetches the current conditions.
 * For each segment whose conditions match, it decrypts the segment file from the image definition
 * directory, parses it, and adds it to that bank at the segment offset.
 */
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Edf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile
{
    public class FwiFileAdapter : IFwiFileAdapter
    {
        private readonly string _imageDefinitionDirectory;
        private readonly IDirectoryService _directoryService;
        private readonly IReadOnlyImageConditions _conditions;
        private readonly IReadOnlyList<FwiFileEntity> _fileEntities;
        private readonly IDictionary<MemoryIdentifier, MemoryProperties> _properties;

        public FwiFileAdapter(string imageDefinitionDirectory, IDirectoryService directoryService, IReadOnlyImageConditions conditions, IReadOnlyList<FwiFileEntity> fileEntities, IDictionary<MemoryIdentifier, MemoryProperties> properties)
        {
            // Properties and file entities must be non-null and non-empty; a null directory
            // service falls back to DirectoryService.Common.
            properties.ThrowIfNullOrEmpty(nameof(properties));
            fileEntities.ThrowIfNullOrEmpty(nameof(fileEntities));
            _properties = properties;
            _fileEntities = fileEntities;
            _conditions = conditions.ThrowIfNull(nameof(conditions));
            _directoryService = directoryService ?? DirectoryService.Common;
            _imageDefinitionDirectory = imageDefinitionDirectory.ThrowIfNullOrWhiteSpace(nameof(imageDefinitionDirectory));
            // Mutates the segments of the caller's entities, so every other holder of the same
            // entity objects also sees the renamed target memories.
            RenameBluetoothIdentifiers(_fileEntities);
        }

        public bool ContainsLoadOperation(string imageId)
        {
            // Compares ImageId with exact, case-sensitive equality across all entities, unlike the
            // case-insensitive Id match in GetLoadOperationImageAsync.
            return _fileEntities.SelectMany(x => x.LoadOperations).Any(x => x.ImageId == imageId);
        }

        public async Task<IObjectFile> GetLoadOperationImageAsync(string imageId)
        {
            // Single throws when no image or more than one image across all entities has this Id;
            // an entity with a null Images list counts as having none.
            var image = _fileEntities.SelectMany(x => x.Images ?? new List<Image>()).Single(x => x.Id.Equals(imageId, StringComparison.OrdinalIgnoreCase));
            // Runs before any condition is fetched, so an image spread over several banks fails
            // without touching the device.
            var memoryBank = GetTargetMemoryBank(image);
            var objectFile = new ObjectFile(_properties);
            var currentConditions = await _conditions.GetConditionsAsync().ConfigureAwait(false);
            // A segment with no relevant conditions is always included; see
            // ContainsActiveCondition.
            foreach (var segment in image.ImageSegments.Where(segment => ContainsActiveCondition(segment, currentConditions)))
            {
                var imageOffset = (int)segment.Offset;
                // The segment file name is resolved relative to the image definition directory,
                // and the directory service locates the encrypted file for it.
                var encryptedImagePath = _directoryService.FindEncryptedFilePath(Path.Combine(_imageDefinitionDirectory, segment.File));
                var serializedFirmware = DataEncryptor.DecryptToString(encryptedImagePath);
                // Every selected segment goes into the one bank found above, at its own offset.
                objectFile.Add(memoryBank, new BufferSegment(imageOffset, DeFile.Parse(serializedFirmware), false));
            }

            return objectFile;
        }

        private static MemoryIdentifier GetTargetMemoryBank(Image image)
        {
            // For example, one segment targeting flash and another targeting the Bluetooth EEPROM
            // gives two distinct names, and the image is rejected. An image with no segments
            // passes this check, but First then throws.
            if (image.ImageSegments.Select(x => x.TargetMemory).Distinct().Count() > 1)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Unsupported FWI content: Image '{image.Id}' consists of multiple memory banks."));
            }
            return MemoryIdentifier.ByName(image.ImageSegments.First().TargetMemory);
        }

        private static void RenameBluetoothIdentifiers(IReadOnlyList<FwiFileEntity> fileEntities)
        {
            foreach (var fileEntity in fileEntities)
            {
                foreach (var image in fileEntity.Images ?? new List<Image>())
                {
                    foreach (var segment in image.ImageSegments)
                    {
                        // "cm3_eeprom" and "bcm_eeprom" both map to the Bluetooth EEPROM name.
                        // Names are compared case-insensitively, and any other target memory is
                        // left unchanged.
                        if (segment.TargetMemory.Equals("cm3_eeprom", StringComparison.OrdinalIgnoreCase) ||
                            segment.TargetMemory.Equals("bcm_eeprom", StringComparison.OrdinalIgnoreCase))
                        {
                            segment.TargetMemory = MemoryIdentifier.BluetoothEeprom.Name;
                        }
                        else if (segment.TargetMemory.Equals("ble_nvm", StringComparison.OrdinalIgnoreCase))
                        {
                            segment.TargetMemory = MemoryIdentifier.BluetoothLowEnergyNvm.Name;
                        }
                        else if (segment.TargetMemory.Equals("nfmi_eeprom", StringComparison.OrdinalIgnoreCase))
                        {
                            segment.TargetMemory = MemoryIdentifier.NfmiEeprom.Name;
                        }
                    }
                }
            }
        }

        private static bool ContainsActiveCondition(ImageSegment segment, IReadOnlyList<Condition> currentConditions)
        {
            // Only segment conditions whose Id matches a current condition Id exactly,
            // case-sensitive, take part; conditions the device does not report are ignored.
            var containedConditions = segment.Conditions?.Where(segmentCondition =>
            {
                return currentConditions.Any(deviceCondition => segmentCondition.Id == deviceCondition.Id);
            }).ToList();

            if (containedConditions == null || !containedConditions.Any())
            {
                return true;
            }

            // Every relevant segment condition must appear among the current conditions under
            // ConditionEqualityComparer.Common. For example, with a segment holding style=A and
            // region=X and a device reporting style=A, region is ignored and the segment is kept;
            // if the device reports style=B, the segment is skipped.
            return currentConditions.Intersect(containedConditions, ConditionEqualityComparer.Common).Count() == containedConditions.Count;
        }

    }
}
