/*
 * Resolves logical firmware metadata for a logical parameter interface version, either by loading
 * a local file whose format version matches or by building it from the device's LPI discovery
 * response. GetFirmwareMetadata first asks IsSupportedFilePresent. If that succeeds,
 * LoadLocalFirmwareMetadataFile deserializes the file through a shared application cache. If not,
 * GenerateFirmwareMetadataFromLpiDefinition sends the discovery command and parses the reply bytes
 * in CreateLpiDefinition. It combines the result with already known metadata from disk, ordered
 * newest first, and writes the result as an encrypted ".discovered" file. That file lets later
 * calls take the loading path instead of querying the device again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Parameters
{
    /// <summary>
    /// Provides logical firmware metadata for a logical parameter interface version. Local metadata files of the
    /// supported version are loaded when present; otherwise the metadata is generated from the LPI discovery
    /// information and stored as a discovered metadata file.
    /// </summary>
    public class LpiDiscoveryLogicalFirmwareMetadataProvider : ILocalLogicalFirmwareMetadataProvider
    {
        /// <summary>
        /// Files with this extension are read and written through the encrypting data-unit
        /// serializer; files with the ".xml" extension below go through the YAX serializer.
        /// </summary>
        private const string EncryptedFileExtension = ".md";
        private const string UnencryptedFileExtension = ".xml";

        private readonly IVersionReportingSerializer<LogicalFirmwareMetadata> _encryptedMetadataSerializer;
        private readonly IVersionReportingSerializer<LogicalFirmwareMetadata> _unencryptedMetadataSerializer;
        private readonly ILpiGetDiscoveryInfoV1Command _lpiGetDiscoveryInfoV1Command;
        private readonly IDirectoryService _directoryService;
        private readonly IApplicationCache _applicationCache;
        private readonly ICategorizedLogger _categorizedLogger;
        private readonly ILocalLogicalFirmwareMetadataProvider _localProvider;

        /// <summary>
        /// Built once in the constructor as the common data path joined with the data-unit name;
        /// every file lookup and write in this class is relative to this directory.
        /// </summary>
        public string FirmwareMetadataDirectoryPath { get; }

        /// <summary>
        /// Always null: this provider exposes no writable directory, even though generation writes
        /// its discovered file into FirmwareMetadataDirectoryPath.
        /// </summary>
        public string? WritableFirmwareMetadataDirectoryPath => null;

        /// <summary>
        /// Only the data path, logger and discovery command are required; each optional dependency
        /// falls back to a default instance, which lets tests substitute file access, caching and
        /// serializers.
        /// </summary>
        public LpiDiscoveryLogicalFirmwareMetadataProvider(ICommonDataPath commonDataPath, ICategorizedLogger categorizedLogger, ILpiGetDiscoveryInfoV1Command readLpiDiscoveryInfoCommand, ILocalLogicalFirmwareMetadataProvider? localLogicalFirmwareMetadataProvider = null, IApplicationCache? applicationCacheOverride = null, IVersionReportingSerializer<LogicalFirmwareMetadata>? unencryptedMetadataSerializer = null, IVersionReportingSerializer<LogicalFirmwareMetadata>? encryptedMetadataSerializer = null, IDirectoryService? directoryService = null)
        {
            FirmwareMetadataDirectoryPath = Path.Combine(commonDataPath.ThrowIfNull(nameof(commonDataPath)).GetCommonDataPath(), LogicalFirmwareMetadataDataUnitDefinition.Common.Name);
            _categorizedLogger = categorizedLogger.ThrowIfNull(nameof(categorizedLogger));
            _lpiGetDiscoveryInfoV1Command = readLpiDiscoveryInfoCommand.ThrowIfNull(nameof(readLpiDiscoveryInfoCommand));
            _unencryptedMetadataSerializer = unencryptedMetadataSerializer ?? new VersionTolerantYaxSerializer<LogicalFirmwareMetadata>(new []{ typeof(LogicalFirmwareMetadata)});
            _encryptedMetadataSerializer = encryptedMetadataSerializer ?? new DataUnitSerializer<LogicalFirmwareMetadata>(LogicalFirmwareMetadataDataUnitDefinition.Common, new GpbSerializer<LogicalFirmwareMetadata>(), categorizedLogger).WithEncryption();
            _applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
            _directoryService = directoryService ?? DirectoryService.Common;
            _localProvider = localLogicalFirmwareMetadataProvider ?? new LocalLogicalFirmwareMetadataProvider(commonDataPath, categorizedLogger);
        }

        public ILogicalFirmwareMetadata GetFirmwareMetadata(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)
        {
            ILogicalFirmwareMetadata? metadata;
            // The generated branch bypasses the cache; it stores a ".discovered.md" file, so a
            // later call for the same version normally finds that file and takes the cached
            // branch.
            if (!IsSupportedFilePresent(logicalParameterInterfaceVersion))
            {
                metadata = GenerateFirmwareMetadataFromLpiDefinition(logicalParameterInterfaceVersion);
            }
            else
            {
                // Keyed by the version, so the loader runs only when the cache holds no entry for
                // it; later calls return the same instance without touching the disk.
                metadata = _applicationCache.GetCache<ILogicalParameterInterfaceVersion, LogicalFirmwareMetadata>(nameof(LogicalFirmwareMetadata), 2)
                    .AddOrGetExisting(logicalParameterInterfaceVersion, () => LoadLocalFirmwareMetadataFile(logicalParameterInterfaceVersion));
            }
            return metadata;
        }

        /// <summary>
        /// Checks four names in a fixed order: "&lt;version&gt;.xml", "&lt;version&gt;.md",
        /// "&lt;version&gt;.discovered.xml" and then "&lt;version&gt;.discovered.md". A name counts
        /// only if the file exists and its format version matches.
        /// </summary>
        public bool IsSupportedFilePresent(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)
        {
            // The version's string form is used directly as the file name without extension.
            string filePath =  logicalParameterInterfaceVersion.ToString();
            var isSupportedFilePresent = IsSupportedFileExtensionPresent(filePath, UnencryptedFileExtension, _unencryptedMetadataSerializer)
                                         || IsSupportedFileExtensionPresent(filePath, EncryptedFileExtension, _encryptedMetadataSerializer);
            if (!isSupportedFilePresent)
            {
                filePath = filePath + ".discovered";
                isSupportedFilePresent = IsSupportedFileExtensionPresent(filePath, UnencryptedFileExtension, _unencryptedMetadataSerializer)
                                         || IsSupportedFileExtensionPresent(filePath, EncryptedFileExtension, _encryptedMetadataSerializer);
            }
            return isSupportedFilePresent;
        }

        private LogicalFirmwareMetadata LoadLocalFirmwareMetadataFile(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)
        {
            string fileNameWithoutExtension = logicalParameterInterfaceVersion.ToString();
            // Two passes: the first tries the plain name and the second the ".discovered" name;
            // within a pass XML wins over the encrypted file, the same precedence
            // IsSupportedFilePresent uses.
            for (int i = 0; i < 2; i++)
            {
                if (IsSupportedFileExtensionPresent(fileNameWithoutExtension, UnencryptedFileExtension, _unencryptedMetadataSerializer))
                {
                    return DeserializeUsingFileExtension(fileNameWithoutExtension, UnencryptedFileExtension, _unencryptedMetadataSerializer);
                }

                if (IsSupportedFileExtensionPresent(fileNameWithoutExtension, EncryptedFileExtension, _encryptedMetadataSerializer))
                {
                    return DeserializeUsingFileExtension(fileNameWithoutExtension, EncryptedFileExtension, _encryptedMetadataSerializer);
                }
                fileNameWithoutExtension = fileNameWithoutExtension + ".discovered";
            }
            string fullPathWithoutExtension = Path.Combine(FirmwareMetadataDirectoryPath, fileNameWithoutExtension);

            // Reached only when no candidate file qualifies, which GetFirmwareMetadata avoids by
            // checking IsSupportedFilePresent first.
            throw new FileNotFoundException("No local firmware metadata file of the supported version was found for logical parameter interface version " + fullPathWithoutExtension);
        }

        /// <summary>
        /// A file qualifies only when it exists and its reported Major and Minor both equal those
        /// of the data-unit definition. Other version parts are not compared, so a file that
        /// differs only in them is still accepted.
        /// </summary>
        private bool IsSupportedFileExtensionPresent(string fileName, string fileExtension, IVersionReportingSerializer<LogicalFirmwareMetadata> versionReportingSerializer)
        {
            string fullPathWithExtension = Path.Combine(FirmwareMetadataDirectoryPath, fileName + fileExtension);
            if (!_directoryService.FileExists(fullPathWithExtension))
            {
                return false;
            }

            // Reads only the format version from the file, not the metadata itself, so the check
            // stays cheaper than a full deserialization.
            var fileVersion = versionReportingSerializer.GetVersionFromFile(fullPathWithExtension, _directoryService);
            return fileVersion.Major == LogicalFirmwareMetadataDataUnitDefinition.Common.Major && fileVersion.Minor == LogicalFirmwareMetadataDataUnitDefinition.Common.Minor;
        }

        /// <summary>
        /// Deserializes the file, then walks every group of every context and points each
        /// LogicalParameter back at the group containing it in the loaded object graph; parameters
        /// of other ILogicalParameter types are left untouched.
        /// </summary>
        private LogicalFirmwareMetadata DeserializeUsingFileExtension(string fileName, string fileExtension, ISerializer<LogicalFirmwareMetadata> serializer)
        {
            string fullPathWithExtension = Path.Combine(FirmwareMetadataDirectoryPath, fileName + fileExtension);
            _categorizedLogger.Info("Loading Firmware Metadata for " + fileName + " from " + fullPathWithExtension + ".");
            var logicalFirmwareMetadata = serializer.DeserializeFromFile(fullPathWithExtension, _directoryService);

            foreach (ILogicalParameterGroup group in logicalFirmwareMetadata.Contexts.Select(x => x.Groups).SelectMany(x => x.Values))
            {
                foreach (ILogicalParameter parameter in group.Parameters.Values)
                {
                    if (parameter is LogicalParameter logicalParameter)
                    {
                        logicalParameter.SetParameterGroup(group);
                    }
                }
            }
            return logicalFirmwareMetadata;
        }

        /// <summary>
        /// Gathers metadata for every locally produced version in the directory, without recursing
        /// into subdirectories, and returns it ordered newest first for the discovery factory.
        /// </summary>
        private static List<ILogicalFirmwareMetadata> GetMetadataFilesOnDisk(string firmwareMetadataDirectoryPath, IDirectoryService directoryService,ILocalLogicalFirmwareMetadataProvider localProvider)
        {
            List<ILogicalFirmwareMetadata> orderedKnownMetadata = new List<ILogicalFirmwareMetadata>();
            foreach (string filePath in directoryService.GetFiles(firmwareMetadataDirectoryPath, "*", false).AsArray())
            {
                // GetFileNameWithoutExtension strips only the last extension, so "1.2.0.md" yields
                // "1.2.0" and is kept, while "1.2.0.discovered.md" yields "1.2.0.discovered" and
                // is skipped by the ".0" test.
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                if (fileName.EndsWith(".0", StringComparison.Ordinal)) //This metadata file is definitely from an LPI, and thus was produced locally.
                {
                    var lpiVersion = new LogicalParameterInterfaceVersion(fileName);
                    // Loads through the local provider, not this class, so the lookup cannot
                    // trigger another discovery and recurse.
                    var metadata = localProvider.GetFirmwareMetadata(lpiVersion);
                    // The ".xml" and ".md" files of one version both pass the filter; the Contains
                    // check drops the second result when the local provider returns an equal
                    // object for it.
                    if (!orderedKnownMetadata.Contains(metadata))
                    {
                        orderedKnownMetadata.Add(metadata);
                    }
                }
            }
            return OrderMetadataByProgram(orderedKnownMetadata);
        }

        /// <remarks>
        /// Currently this only orders the metadata to enable processing of Cycles. If we want to do more powerful processing in the future, this would need to be substantially more powerful than a program granularity ordering.
        /// </remarks>
        private static List<ILogicalFirmwareMetadata> OrderMetadataByProgram(List<ILogicalFirmwareMetadata> knownMetadata)
        {
            LinkedList<ILogicalFirmwareMetadata> orderedKnownMetadata = new LinkedList<ILogicalFirmwareMetadata>();

            foreach (ILogicalFirmwareMetadata? firmware in knownMetadata)
            {
                if (orderedKnownMetadata.Count == 0)
                {
                    orderedKnownMetadata.AddFirst(firmware);
                }
                else
                {
                    bool isInserted = false;
                    // Scans from the front and inserts before the first entry the new item
                    // outranks; because no branch fires on equal or lower versions, ties end up
                    // after existing equal entries.
                    foreach (ILogicalFirmwareMetadata? orderedFirmware in orderedKnownMetadata)
                    {
                        if (firmware.LogicalParameterInterfaceVersion.Family > orderedFirmware.LogicalParameterInterfaceVersion.Family)
                        {
                            orderedKnownMetadata.AddBefore(orderedKnownMetadata.Find(orderedFirmware), firmware);
                            isInserted = true;
                            break;
                        }

                        if (firmware.LogicalParameterInterfaceVersion.Family == orderedFirmware.LogicalParameterInterfaceVersion.Family
                            && firmware.LogicalParameterInterfaceVersion.Major > orderedFirmware.LogicalParameterInterfaceVersion.Major)
                        {
                            orderedKnownMetadata.AddBefore(orderedKnownMetadata.Find(orderedFirmware), firmware);
                            isInserted = true;
                            break;
                        }

                        if (firmware.LogicalParameterInterfaceVersion.Family == orderedFirmware.LogicalParameterInterfaceVersion.Family
                            && firmware.LogicalParameterInterfaceVersion.Major == orderedFirmware.LogicalParameterInterfaceVersion.Major
                            && firmware.LogicalParameterInterfaceVersion.Minor > orderedFirmware.LogicalParameterInterfaceVersion.Minor)
                        {
                            orderedKnownMetadata.AddBefore(orderedKnownMetadata.Find(orderedFirmware), firmware);
                            isInserted = true;
                            break;
                        }
                    }

                    // The new item ranks at or below every present entry, so it goes to the tail.
                    if (!isInserted)
                    {
                        orderedKnownMetadata.AddLast(firmware);
                    }
                }
            }

            return orderedKnownMetadata.AsList();
        }

        private ILogicalFirmwareMetadata GenerateFirmwareMetadataFromLpiDefinition(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)
        {
            // Blocks the calling thread until the device answers the discovery command.
            var lpiResponse = _lpiGetDiscoveryInfoV1Command.GetDiscoveryInfoAsync().AwaitSynchronously();
            var lpiDefinition = CreateLpiDefinition(lpiResponse);
            // Known metadata is read on every generation, because newly discovered files are
            // excluded and the set on disk may have changed.
            var knownMetadata = GetMetadataFilesOnDisk(FirmwareMetadataDirectoryPath, _directoryService, _localProvider);
            var discoveredFirmwareMetadataFactory = new DiscoveredFirmwareMetadataFactory();
            var logicalFirmwareMetadata = discoveredFirmwareMetadataFactory.CreateLogicalFirmwareMetadata(lpiDefinition, knownMetadata, logicalParameterInterfaceVersion);
            // Always written encrypted under the ".discovered" name, the last candidate that
            // IsSupportedFilePresent checks.
            string metadataFileName = FormattableString.Invariant($"{logicalParameterInterfaceVersion}.discovered{EncryptedFileExtension}");
            string fullPathWithExtension = Path.Combine(FirmwareMetadataDirectoryPath, metadataFileName);
            _encryptedMetadataSerializer.SerializeToFile(logicalFirmwareMetadata, fullPathWithExtension);
            return logicalFirmwareMetadata;
        }

        /// <summary>
        /// Parses the discovery reply as a sequence of counts, each followed by the records it
        /// announces. Offset advances past each field, so every field's position depends on the
        /// sizes of all earlier ones. A reply shorter than its counts require throws
        /// IndexOutOfRangeException at the next array index.
        /// </summary>
        private static LpiDefinition CreateLpiDefinition(ILpiGetDiscoveryInfoV1Response response)
        {
            int offset = 0;
            byte[] data = response.GetBytes().AsArray();

            byte statusWordAddressCount = data[offset++];
            byte statusWordBitMaskCount = data[offset++];
            // Two-byte register count, read through the project's GetUInt16 extension; the byte
            // order is defined there.
            ushort analogRegisterCount = data.AsReadOnlyList().GetUInt16(offset);
            offset += 2;
            byte[] analogMemoryLocators = Array.Empty<byte>();
            for (int index = 0; index < analogRegisterCount; index++)
            {
                // Each analog record has a four-byte head whose last byte is a count n, followed
                // by 2n bytes; with n = 3 the record takes 4 + 6 = 10 bytes.
                var immediateJumpMapCountByte = data[offset + 3];
                analogMemoryLocators = analogMemoryLocators.Concat(data.QuickSkip(offset).Take(4 + 2* immediateJumpMapCountByte).AsArray());
                offset += 4 + 2*immediateJumpMapCountByte;
            }
            ushort digitalRegisterCount = data.AsReadOnlyList().GetUInt16(offset);
            offset += 2;
            byte[] digitalMemoryLocators = Array.Empty<byte>();
            for (int index = 0; index < digitalRegisterCount; index++)
            {
                // Digital records share the four-byte head but carry 6 bytes per counted entry;
                // with n = 2 the record takes 4 + 12 = 16 bytes.
                var immediateJumpMapCountByte = data[offset + 3];
                digitalMemoryLocators = digitalMemoryLocators.Concat(data.QuickSkip(offset).Take(4 + 6 * immediateJumpMapCountByte).AsArray());
                offset += 4 + 6 * immediateJumpMapCountByte;
            }

            // The following three sections each start with a one-byte count followed by fixed-size
            // entries: 8 bytes for jump maps and 2 bytes for each size table.
            byte analogJumpMapCount = data[offset++];
            var analogJumpMaps = data.QuickSkip(offset).Take(8 * analogJumpMapCount).ToArray();
            offset += 8 * analogJumpMapCount;
            byte analogMemoryLocatorSizeCount = data[offset++];
            var analogMemoryLocatorSizes = data.QuickSkip(offset).Take(2 * analogMemoryLocatorSizeCount).ToArray();
            offset += 2* analogMemoryLocatorSizeCount;
            byte analogJumpMemoryLocatorSizeCount = data[offset++];
            var analogImmediateJumpMemoryLocatorSizes = data.QuickSkip(offset).Take(2 * analogJumpMemoryLocatorSizeCount).ToArray();
            offset += 2 * analogJumpMemoryLocatorSizeCount;
            byte lookupsCount = data[offset++];
            byte[] lookups = new byte[0];
            for (int index = 0; index < lookupsCount; index++)
            {
                // Each lookup table begins with its own entry count m, and that count byte is kept
                // with the 2m entry bytes; with m = 5 the table takes 11 bytes.
                var lookupTableEntryCountByte = data[offset];
                lookups = lookups.Concat(data.QuickSkip(offset).Take(1 + 2 * lookupTableEntryCountByte).ToArray());
                offset += 1 + 2 * lookupTableEntryCountByte;
            }

            return new LpiDefinition(statusWordAddressCount, statusWordBitMaskCount, analogRegisterCount, analogMemoryLocators, digitalRegisterCount, digitalMemoryLocators, analogJumpMapCount, analogJumpMaps, analogMemoryLocatorSizeCount, analogMemoryLocatorSizes, analogJumpMemoryLocatorSizeCount, analogImmediateJumpMemoryLocatorSizes, lookupsCount, lookups);
        }
    }
}
