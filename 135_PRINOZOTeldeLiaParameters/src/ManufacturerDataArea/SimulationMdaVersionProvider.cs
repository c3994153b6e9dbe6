/*
 * Finds, for each MDA identity, the newest .mda file version in the common data folder whose
 * memory block fits the firmware's non-volatile block of the same name. Both public methods fetch
 * firmware metadata and go through a per-identity application cache keyed by firmware
 * configuration version, so the folder scan and block checks run on a cache miss. The scan orders
 * file versions newest first and returns the first one that passes the check, or null.
 * VendorDataExtensions separately reads the device side from a vendor data dictionary.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    /// <summary>
    /// Provides the compatible MDA file version in the simulation configuration.
    /// </summary>
    public class SimulationMdaVersionProvider : ICompatibleMdaVersionProvider
    {
        private readonly ICommonDataPath _commonDataPath;
        private readonly IMdaBlockProvider _blockProvider;
        private readonly IDirectoryService _directoryService;
        private readonly IApplicationCache _applicationCache;
        private readonly IFirmwareMetadataProvider _metadataProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulationMdaVersionProvider"/> class.
        /// </summary>
        /// <param name="blockProvider">The MDA block slicer.</param>
        /// <param name="commonDataPath">The <see cref="ICommonDataPath" />.</param>
        /// <param name="metadataProvider">The metadata data provider.</param>
        /// <param name="directoryService">The <see cref="IDirectoryService"/>.</param>
        /// <param name="applicationCacheOverride">An <see cref="IApplicationCache"/> override (unit tests).</param>
        public SimulationMdaVersionProvider(
            IMdaBlockProvider blockProvider,
            ICommonDataPath commonDataPath,
            IFirmwareMetadataProvider metadataProvider,
            IDirectoryService directoryService = null,
            IApplicationCache applicationCacheOverride = null)
        {
            // Optional services fall back to shared Common instances, while required ones throw
            // when null.
            _directoryService = directoryService ?? DirectoryService.Common;
            _blockProvider = blockProvider.ThrowIfNull(nameof(blockProvider));
            _commonDataPath = commonDataPath.ThrowIfNull(nameof(commonDataPath));
            _applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
            _metadataProvider = metadataProvider.ThrowIfNull(nameof(metadataProvider));
        }

        /// <inheritdoc />
        public IDictionary<MdaIdentity, Version> GetLatestSupportedVersions(FirmwareConfigurationVersion configurationVersion, ICategorizedLogger logger)
        {
            // Identities without a supported version are left out, so the result may hold fewer
            // entries than MdaIdentity.All.
            var genericIdentities = MdaIdentity.All;
            var versions = new Dictionary<MdaIdentity, Version>(genericIdentities.Count);
            var metadata = _metadataProvider.GetFirmwareMetadata(configurationVersion, logger);
            foreach (var identity in genericIdentities)
            {
                var detectedVersion = GetOrDetermineLatestSupportedVersion(identity, metadata, logger);
                if (detectedVersion != null)
                {
                    versions.Add(identity, detectedVersion);
                }
            }

            return versions;
        }

        /// <inheritdoc />
        public Version GetLatestSupportedVersion(MdaIdentity identity, FirmwareConfigurationVersion configurationVersion, ICategorizedLogger logger)
        {
            // Unlike the batch method, this one returns a null result to the caller as is.
            var metadata = _metadataProvider.GetFirmwareMetadata(configurationVersion, logger);
            return GetOrDetermineLatestSupportedVersion(identity, metadata, logger);
        }

        private Version GetOrDetermineLatestSupportedVersion(MdaIdentity identity, FirmwareMetadata metadata, ICategorizedLogger logger)
        {
            // The cache name embeds the identity, giving each identity its own cache whose entries
            // are keyed by the metadata's firmware configuration version.
            var cacheKey = FormattableString.Invariant($"{nameof(SimulationMdaVersionProvider)}-{identity}");
            return _applicationCache.GetCache<FirmwareConfigurationVersion, Version>(cacheKey, 5)
                .AddOrGetExisting(metadata.FirmwareConfigurationVersion, () =>
                    DetermineLatestSupportedVersion(identity, metadata, logger));
        }

        private Version DetermineLatestSupportedVersion(MdaIdentity identity, FirmwareMetadata metadata, ICategorizedLogger logger)
        {
            // The folder path is the common data path, then the MDA data unit name, then the
            // identity name.
            var mdaFolder = Path.Combine(
                _commonDataPath.GetCommonDataPath(),
                ManufacturerDataAreaDataUnitDefinition.Common.Name,
                identity.Name);

            // A missing folder throws instead of yielding null, which also aborts
            // GetLatestSupportedVersions for every identity.
            if (!_directoryService.DirectoryExists(mdaFolder))
            {
                throw new DirectoryNotFoundException(FormattableString.Invariant($"The {identity} identity MDA folder was not found in the path '{mdaFolder}'."));
            }

            var mdaFiles = _directoryService.EnumerateFilesWithExtension([mdaFolder], ".mda");
            // Each file name without its extension must parse as a System.Version, e.g.
            // "2.1.0.mda" gives 2.1.0, while a name such as "latest.mda" makes the Version
            // constructor throw.
            var versions = mdaFiles
                .Where(path => path is not null)
                .Select(filename => new Version(Path.GetFileNameWithoutExtension(filename)))
                .ToArray();
            // Sorting ascending and then reversing gives newest first under numeric comparison,
            // e.g. 1.2, 2.0, 1.10 becomes 2.0, 1.10, 1.2.
            Array.Sort(versions);
            Array.Reverse(versions);

            // Older versions are tried only after newer ones fail, and if none passes,
            // FirstOrDefault yields null.
            return versions.FirstOrDefault(version => IsIdentityVersionSupported(identity, version, metadata, logger));
        }

        private bool IsIdentityVersionSupported(
            MdaIdentity identity,
            Version version,
            FirmwareMetadata metadata,
            ICategorizedLogger logger)
        {
            // Loads the MDA block for this exact identity and version.
            var retrievedBlock = _blockProvider.GetMdaMemoryBlock(
                identity,
                version,
                logger);

            // MDA contains no values. No need to check supported blocks.
            if (retrievedBlock.BitIndexedParameters.Count == 1)
            {
                return false;
            }

            try
            {
                // Volatile banks are skipped. The first non-volatile bank holding a block with the
                // retrieved block's name decides the result, and later banks are not checked.
                foreach (var memoryBank in metadata.MemoryBanks.Where(bank => !bank.IsVolatile))
                {
                    // All other parameters check the last memory location of each block
                    var firstBlock =
                        memoryBank.MemoryBlocks.FirstOrDefault(block => retrievedBlock.Name == block.Name);

                    if (firstBlock != null)
                    {

                        // The MDA fits when its last parameter ends within the block. For example,
                        // 64 words of 2 bytes give 128 bytes, so an end offset of 130 fails.
                        return ManufacturerDataAreaDefinition.GetLastParameterEndByteOffset(
                               retrievedBlock,
                               firstBlock.BytesPerWord)
                           <= firstBlock.SizeInWords * firstBlock.BytesPerWord;
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException during the check is logged and counted as
                // unsupported, so the scan moves on to the next older version.
                logger.Info(FormattableString.Invariant($"{identity} MDA version '{version}' is not supported in firmware configuration version '{metadata.FirmwareConfigurationVersion}'."));
            }

            // Also reached when no non-volatile bank has a block named like the MDA.
            return false;
        }
    }

    /// <summary>
    /// Provides helper methods for extracting vendor data.
    /// </summary>
    public static class VendorDataExtensions
    {
        /// <summary>
        /// Gets the <see cref="Side"/> from the vendor data.
        /// </summary>
        /// <param name="vendorData">A dictionary representing the VendorData value.</param>
        /// <returns>Depending on the "MDA_IsRightSideAid" key and value, will determine if the device is <see cref="Side.Left"/> or <see cref="Side.Right"/>.</returns>
        public static Side GetSide(this IDictionary<string, object> vendorData)
        {
            // The cast unboxes the entry, so a missing key throws KeyNotFoundException and a
            // non-bool value throws InvalidCastException. False gives Left and true gives Right.
            return !(bool) vendorData["MDA_IsRightSideAid"] ? Side.Left : Side.Right;
        }
    }
}
