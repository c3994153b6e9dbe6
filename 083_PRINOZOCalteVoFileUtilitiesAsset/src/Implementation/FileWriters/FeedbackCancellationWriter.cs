/*
 * Copies feedback-cancellation object files into an FBC folder under the output path, using the
 * version-to-file map produced by FeedbackCancellationObjectFileMapWriter. The constructor creates
 * the folder. Save then copies one file for each requested version that the map contains,
 * decrypting ".enc" sources when the plain file is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters
{
    public class FeedbackCancellationWriter
    {
        private readonly string _fbcDirectory;
        private readonly IDirectoryService _directoryService;
        private readonly IEnumerable<FirmwareConfigurationVersion> _versions;

        private readonly Dictionary<FirmwareConfigurationVersion, FeedbackCancellationObjectFilePair>
            _feedbackCancellationToVersionMap;

        public FeedbackCancellationWriter(
            string pathToOutput,
            IEnumerable<FirmwareConfigurationVersion> versions,
            Dictionary<FirmwareConfigurationVersion, FeedbackCancellationObjectFilePair> feedbackCancellationToVersionMap,
            IDirectoryService directoryService = null)
        {
            _versions = versions;
            _directoryService = directoryService ?? DirectoryService.Common;
            _feedbackCancellationToVersionMap = feedbackCancellationToVersionMap;

            _fbcDirectory = Path.Combine(pathToOutput, "FBC");
            _directoryService.EnsureDirectoryExists(_fbcDirectory);
        }

        public void Save()
        {
            // Requested versions missing from the map are silently skipped. Versions that share a
            // group point at the same source and output name, so that file is copied once per such
            // version.
            foreach (FirmwareConfigurationVersion version in _versions
                .Where(v => _feedbackCancellationToVersionMap.ContainsKey(v)))
            {
                FeedbackCancellationObjectFilePair revision = _feedbackCancellationToVersionMap[version];
                CopyObjectFile(revision.SourcePath, revision.OutputFilename);
            }
        }

        private void CopyObjectFile(string inputPath, string destinationName)
        {
            // Mirrors the map writer's fallback: the map stores unsuffixed paths, and the
            // encrypted sibling is used only when the plain file does not exist.
            string filepath = _directoryService.FileExists(inputPath)
                ? inputPath
                : inputPath + ".enc";
            using (Stream origin = _directoryService.OpenReadFile(filepath))
            {
                // The decision is based on the resolved path's suffix, compared
                // case-insensitively, so an input path that already ends in ".enc" is decrypted as
                // well.
                Stream source = filepath.EndsWith(".enc", StringComparison.OrdinalIgnoreCase)
                    ? DataEncryptor.Decrypt(origin, (string)null)
                    : origin;
                using (Stream destination = _directoryService.CreateFile(Path.Combine(_fbcDirectory, destinationName)))
                {
                    source.CopyTo(destination);
                }
            }
        }
    }
}
