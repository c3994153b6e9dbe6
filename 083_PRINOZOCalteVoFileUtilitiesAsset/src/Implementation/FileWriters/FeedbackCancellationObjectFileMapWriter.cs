/*
 * Builds the map from firmware configuration versions to feedback-cancellation object files,
 * deduplicating the files by content. Legacy sources come from .emm files under the latest legacy
 * firmware path, and T3 sources from FBCInit.o files found beside XML firmware definitions.
 * AddUnique groups both by a SHA-256 checksum of the (decrypted) file, and GetUniqueSources
 * expands each group into one entry per version. Every entry in a group shares one output name
 * built from the group's earliest version. GenerateMap can serialize the entries to the map file
 * and returns the version-keyed pairs that FeedbackCancellationWriter copies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters
{
    public class FeedbackCancellationObjectFileMapWriter : IFeedbackCancellationObjectFileMapWriter
    {
        private readonly IDirectoryService _directoryService;
        private readonly IFirmwareDefinitionSourceLocationProvider _sourceLocationProvider;
        private readonly ISerializer<List<FeedbackCancellationObjectFileEntity>> _mapSerializer;

        /// <summary>
        /// Backing field for Common, filled on first access with an instance built from the default
        /// dependencies.
        /// </summary>
        private static FeedbackCancellationObjectFileMapWriter _common;

        public static IFeedbackCancellationObjectFileMapWriter Common =>
            ThreadSafe.LazyInit(ref _common, () => new FeedbackCancellationObjectFileMapWriter());

        private SHA256CryptoServiceProvider _cryptoServiceProvider;

        /// <summary>
        /// Created on first use and reused for every checksum this instance computes.
        /// </summary>
        private SHA256CryptoServiceProvider CryptoServiceProvider =>
            _cryptoServiceProvider ?? (_cryptoServiceProvider = new SHA256CryptoServiceProvider());

        public FeedbackCancellationObjectFileMapWriter(
            IDirectoryService directoryService = null,
            IFirmwareDefinitionSourceLocationProvider sourceLocationProvider = null,
            ISerializer<List<FeedbackCancellationObjectFileEntity>> mapSerializer = null)
        {
            // Each null argument falls back to a shared default, so the parameterless constructor
            // used by Common is fully wired.
            _directoryService = directoryService ?? DirectoryService.Common;
            _mapSerializer = mapSerializer ?? new YaxSerializer<List<FeedbackCancellationObjectFileEntity>>();
            _sourceLocationProvider = sourceLocationProvider ?? FirmwareDefinitionSourceLocationProvider.Common;
        }

        public Dictionary<FirmwareConfigurationVersion, FeedbackCancellationObjectFilePair> GenerateMap(
            string outputFolder,
            bool writeToFile = true)
        {
            // The FBC folder is created even when writeToFile is false, matching the folder
            // FeedbackCancellationWriter copies into.
            string fbcPath = Path.Combine(outputFolder, "FBC");
            _directoryService.EnsureDirectoryExists(fbcPath);
            var uniqueSources = GetUniqueSources();
            if (writeToFile)
            {
                string outputPath = Path.Combine(outputFolder, FeedbackCancellationObjectFileMapProvider.MapFilepath);
                using (var stream = _directoryService.CreateFile(outputPath))
                {
                    // Only the entity half of each tuple is written to the map file; the source
                    // paths appear only in the returned dictionary.
                    var records = uniqueSources.Select(s => s.Item2).ToList();
                    _mapSerializer.Serialize(records, stream);
                }
            }

            // Keys are parsed back from each entity's version string. A version that landed in two
            // different checksum groups would produce a duplicate key, and ToDictionary would
            // throw.
            return uniqueSources.ToDictionary(
                e => FirmwareConfigurationVersion.Parse(e.Item2.FirmwareConfigurationVersion),
                e => new FeedbackCancellationObjectFilePair
                {
                    SourcePath = e.Item1,
                    OutputFilename = e.Item2.SourceFilename
                });
        }

        private List<Tuple<string, FeedbackCancellationObjectFileEntity>> GetUniqueSources()
        {
            // ReSharper disable once StringLiteralTypo
            var emmFilePaths = _directoryService.EnumerateFilesWithExtension(
                new[] { _sourceLocationProvider.GetLatestLegacyFirmwareVersionPath() }, ".emm");
            // Legacy sources go in before T3 sources, so for identical content the stored source
            // path is the first legacy one seen.
            var emmConversionSourceProvider = new EmmFeedbackCancellationSourceProvider(null, null);
            var legacySources = emmConversionSourceProvider.GetFirmwareConversionSources(emmFilePaths);
            // Keyed by checksum; the value holds the first source path with that content and every
            // version that shares it.
            var sources = new Dictionary<string, Tuple<string, HashSet<FirmwareConfigurationVersion>>>();
            AddUnique(sources, legacySources);
            AddUnique(sources, GetT3FirmwareSources());
            // Example: if versions A and B have identical files and A compares earlier, both
            // entries get SourceFilename "FBCInit." + A + ".o" and the same source path.
            return sources.Values
                .Select(source => new { source, earliest = GetEarliestVersion(source.Item2) })
                .SelectMany(a => a.source.Item2,
                    (a, version) =>
                        Tuple.Create(a.source.Item1, new FeedbackCancellationObjectFileEntity
                        {
                            FirmwareConfigurationVersion = version.String,
                            SourceFilename = "FBCInit." + a.earliest + ".o"
                        })).ToList();
        }

        /// <summary>
        /// Linear scan using CompareTo. It would fail on an empty sequence, but every set built by
        /// AddUnique starts with one version.
        /// </summary>
        private static FirmwareConfigurationVersion GetEarliestVersion(IEnumerable<FirmwareConfigurationVersion> versions)
        {
            var versionList = versions.ToArray();
            var earliest = versionList[0];
            for (int i = 1; i < versionList.Length; i++)
            {
                if (earliest.CompareTo(versionList[i]) > 0)
                {
                    earliest = versionList[i];
                }
            }

            return earliest;
        }

        private IEnumerable<IFirmwareConversionSource> GetT3FirmwareSources()
        {
            // Discovers XML firmware definitions under the T3 path. The factory's component is
            // cast to a sequence of conversion sources.
            var context = new FirmwareDefinitionPathDiscoveryContext(
                SupportedSourceFormat.Xml,
                new[] { _sourceLocationProvider.T3FirmwarePath });
            var factory = new FirmwareDefinitionPathDiscoveryFactory();
            var converter = (IEnumerable<IFirmwareConversionSource>)factory.CreateComponent(context);
            // Lazily evaluated: the directory and manifest lookups run only when AddUnique
            // enumerates the result. Each discovered source must have at least one path, because
            // First() is called on it.
            return converter
                .Select(
                    source => new
                    {
                        source,
                        parentDirectory = _directoryService.GetFullDirectoryPath(source.SourcePaths.First())
                    })
                .Select(a => new { a, interfaceFolder = _directoryService.FindParentDirectoryWithName(a.parentDirectory, "interface") })
                .Select(a => new { a, manifestWrapper = FirmwareManifestEntityWrapper.Load(a.a.parentDirectory, null, null, "downloadable_modules", true) })
                .Select(a => new { a, fbcFile = Path.Combine(a.a.interfaceFolder, "..", "downloadable_modules", "fbcinitialization", "FBCInit.o") })
                .Where(a => a.a.manifestWrapper.FileExists(a.fbcFile))
                .Select(a => new FirmwareConversionSource(a.a.a.a.source.Version, new[] { a.fbcFile }));
        }

        private void AddUnique(
            Dictionary<string, Tuple<string, HashSet<FirmwareConfigurationVersion>>> unique,
            IEnumerable<IFirmwareConversionSource> unfiltered)
        {
            // Sources without any path are skipped; only the first path of each is hashed.
            foreach (IFirmwareConversionSource source in unfiltered.Where(s => s.SourcePaths.Any()))
            {
                bool encrypted = false;
                var filePath = source.SourcePaths.First();
                // When the plain file is absent, its ".enc" sibling is hashed after decryption.
                // The stored path stays unsuffixed, and FeedbackCancellationWriter repeats the
                // same fallback.
                if (!_directoryService.FileExists(filePath))
                {
                    filePath += ".enc";
                    encrypted = true;
                }

                var checksum = CalculateChecksum(filePath, encrypted);
                if (!unique.ContainsKey(checksum))
                {
                    unique.Add(checksum,
                        Tuple.Create(source.SourcePaths.First(), new HashSet<FirmwareConfigurationVersion> { source.Version }));
                }
                else
                {
                    // A version already in the set is ignored by the HashSet.
                    unique[checksum].Item2.Add(source.Version);
                }
            }
        }

        private string CalculateChecksum(string filepath, bool encrypted)
        {
            byte[] hash;
            using (Stream origin = _directoryService.OpenReadFile(filepath))
            {
                // Hashing the decrypted stream makes encrypted and plain copies of the same
                // content produce the same key.
                Stream original = encrypted
                    ? DataEncryptor.Decrypt(origin, (string)null)
                    : origin;
                hash = CryptoServiceProvider.ComputeHash(original);
            }

            // The hash bytes are turned into a string only so they can serve as a dictionary key.
            return Encoding.UTF8.GetString(hash);
        }
    }
}
