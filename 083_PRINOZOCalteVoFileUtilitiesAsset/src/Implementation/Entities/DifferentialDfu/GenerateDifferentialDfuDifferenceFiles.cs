/*
 * Turns command-line arguments into firmware difference files. The mode letter picks either one
 * source/target pair from arguments 3 and 4 (S) or a list of pairs read from a JSON file (J), and
 * the P, D or B letter restricts diffs to encrypted, unencrypted or unrestricted builds. Every
 * source is paired with its target, the shared diff generator runs on all pairs in parallel, and
 * results collect in a concurrent bag. Only after every diff finishes are the results written, one
 * at a time, as JSON .diff files in the output directory named by argument 0. Validation failures
 * print a message and then throw.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using Newtonsoft.Json;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities.DifferentialDfu
{
    /// <summary>
    /// All collaborators are readonly fields set once in the constructor; the only public entry
    /// point is ProcessArgumentsAndGenerateFirmwareDifferenceFiles.
    /// </summary>
    [Description(
        "Generates differential DFU diffs between the specified firmware releases")]
    public class GenerateDifferentialDfuDifferenceFiles
    {
        /// <summary>
        /// The same generator instance is handed to every parallel worker, so it is called
        /// concurrently for different (target, source) pairs.
        /// </summary>
        private readonly IFirmwareUpdatePackageFilesDiffGenerator _diffGenerator;
        private readonly IDirectoryService _directoryService;
        private readonly ICategorizedLogger _log;
        /// <summary>
        /// Optional callback that supplies a replacement argument array when the given arguments
        /// fail the shape check; when it is null, a bad shape throws the usage ArgumentException
        /// instead.
        /// </summary>
        private readonly Func<string[]> _promptForArgumentsIfRequired;

        /// <summary>
        /// Passes null for every collaborator, so all defaults are used and no prompt callback is
        /// set, leaving malformed arguments to throw.
        /// </summary>
        public GenerateDifferentialDfuDifferenceFiles()
            : this(null, null, null, null)
        {
        }

        /// <summary>
        /// Each null dependency falls back to a default; the logger and directory service are
        /// resolved first because the default diff generator is built from them.
        /// </summary>
        public GenerateDifferentialDfuDifferenceFiles(
            IFirmwareUpdatePackageFilesDiffGenerator diffGenerator,
            Func<string[]> promptForArgumentsIfArgumentsMalformedOrMissing,
            IDirectoryService directoryService,
            ICategorizedLogger log,
            int cacheSize = 100)
        {
            _log = log ??
                   Common.Logging.Logger.Common()
                       .BindCategory(nameof(GenerateDifferentialDfuDifferenceFiles));
            _promptForArgumentsIfRequired = promptForArgumentsIfArgumentsMalformedOrMissing;
            _directoryService = directoryService ?? DirectoryService.Common;

            // cacheSize only reaches this default generator, together with 0.9 and the resolved
            // logger and directory service; a supplied generator ignores cacheSize.
            _diffGenerator = diffGenerator ?? new FirmwareUpdatePackageFilesDiffGenerator(_log, 0.9,
                cacheSize, null, _directoryService);
        }

        /// <summary>
        /// Returns argv itself, not any prompted replacement and not the paths of the written
        /// files.
        /// </summary>
        public IEnumerable<string> ProcessArgumentsAndGenerateFirmwareDifferenceFiles(
            IEnumerable<string> argv)
        {
            // argv is enumerated once into an array so that all the index checks and lookups below
            // work on fixed values.
            var arguments = argv.ToArray();

            // Bail out if not specified on the command line, but try to match
            FirmwareEncryptionType? buildType = null;
            bool singleDiffMode = false;
            // With fewer than 3 arguments singleDiffMode stays false and the shape check fails
            // before any index is read; when argument 2 matches, buildType is already set here and
            // is not matched again.
            if (arguments.Length >= 3)
            {
                singleDiffMode = TryMatchBuildType(arguments[2], out buildType);
            }

            // The shape passes only when the build type matched, the count is 4 or 5, J comes with
            // 4 and S with 5. For example, [out, S, P, src, tgt] passes, while [out, J, P, file,
            // extra] fails. An unknown letter with a valid count passes here and is rejected
            // further down.
            if (!singleDiffMode ||
                (arguments.Length != 4 && arguments.Length != 5) ||
                (arguments[1].Equals("J", StringComparison.OrdinalIgnoreCase) && arguments.Length == 5) ||
                (arguments[1].Equals("S", StringComparison.OrdinalIgnoreCase) && arguments.Length == 4))
            {
                if (_promptForArgumentsIfRequired == null)
                {
                    throw new ArgumentException(
                        "Usage: \"Output Directory\" [J|S] [P|D|B] \"JSON input file path or source version folder\" \"Unused in JSON mode or target version folder\"",
                        nameof(argv));
                }
                // Prompted arguments skip the count check. singleDiffMode is reset to false, so the
                // build type is matched again below.
                arguments = _promptForArgumentsIfRequired();
                singleDiffMode = false;
            }

            // Both letters are compared case-insensitively, so "j" and "s" are accepted too; at
            // most one flag can be true.
            bool useJson = arguments[1].Equals("J", StringComparison.OrdinalIgnoreCase);
            bool singleTargetSourceDiff = arguments[1].Equals("S", StringComparison.OrdinalIgnoreCase);

            if (!useJson && !singleTargetSourceDiff)
            {
                // The message is printed to the console and then thrown, the same pattern every
                // validation failure below follows.
                var msg =
                    $"Arg{1}: The only valid choices for this argument are 'J' (json file) or 'S' (single update path based on the source and target folders). {arguments[1]} isn't a valid choice.";
                Console.WriteLine(msg);
                throw new InvalidOperationException(msg);
            }

            // Only prompted arguments reach this match; B succeeds with buildType left null, so no
            // restriction is passed to the generator.
            if (!singleDiffMode && !TryMatchBuildType(arguments[2], out buildType))
            {
                Console.WriteLine($"Arg{2}: The specified build type argument {arguments[2]} was not 'P', 'D', or 'B'.");
                throw new ArgumentException($"Arg{2}: The specified build type argument {arguments[2]} was not 'P', 'D', or 'B'.",
                    nameof(argv));
            }

            List<FirmwareVersionsToDiffArguments> argsToProcess = null;
            // In S mode argument 3 is the source folder and argument 4 is the target, giving one
            // entry with one source.
            if (singleTargetSourceDiff)
            {
                var sourcePath = arguments[3];
                var targetPath = arguments[4];

                argsToProcess = new List<FirmwareVersionsToDiffArguments>
                {
                    new FirmwareVersionsToDiffArguments
                    {
                        TargetPath = targetPath, SourcePaths = new List<string> {sourcePath}
                    }
                };
            }
            else
            {
                var jsonFilePath = arguments[3];

                // Read the JSON file specified
                if (string.IsNullOrEmpty(jsonFilePath) ||
                    !_directoryService.FileExists(jsonFilePath))
                {
                    Console.WriteLine($"The json file {jsonFilePath} couldn't be found, or it was null/empty.");
                    throw new ArgumentException(
                        $"The json file {jsonFilePath} couldn't be found, or it was null/empty.",
                        nameof(argv));
                }

                // Any open, read or deserialize failure is printed and rethrown unchanged; the
                // entries are taken as the FirmwareVersionsToDiff list of the deserialized object.
                try
                {
                    using (var stream = _directoryService.OpenReadFile(jsonFilePath))
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            var json = reader.ReadToEnd();

                            var diffList =
                                JsonConvert.DeserializeObject<FirmwareVersionsToDiffArgumentsList>(
                                    json);
                            argsToProcess = diffList.FirmwareVersionsToDiff;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Failed to open, read, or deserialize the json file {jsonFilePath}, error: {ex.Message}");
                    throw;
                }
            }

            // Validate remaining arguments
            var outputDirectory = arguments[0];
            // The output directory is checked only after the inputs are parsed, so a bad mode
            // letter or a missing JSON file is reported first.
            if (string.IsNullOrEmpty(outputDirectory))
            {
                Console.WriteLine($"Arg{0}: A non-null output directory must be specified");
                throw new ArgumentNullException(
                    nameof(argv),
                    $"Arg{0}: A non-null output directory must be specified");
            }

            // Create the output directory if missing
            try
            {
                // A creation failure is printed and rethrown, so no diff runs without an output
                // directory.
                _directoryService.CreateDirectory(outputDirectory, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to create output directory {outputDirectory}, exception: {ex.Message}");
                throw;
            }

            // The capacity is the total number of source paths, with a null SourcePaths counted as
            // zero, because each source becomes one pair; for example, entries with 2 and 3
            // sources give 5.
            var diffArgsList = new List<(string, string)>(argsToProcess.Sum(x => x.SourcePaths?.Count ?? 0));

            // Every entry is validated before any diff runs, so one bad entry stops the whole run:
            // a null or empty target, a null source list or any empty source throws.
            foreach (var firmwareVersionsToDiffArgumentsList in argsToProcess)
            {
                // Validate the argument lists
                if (string.IsNullOrEmpty(firmwareVersionsToDiffArgumentsList.TargetPath) ||
                    (firmwareVersionsToDiffArgumentsList.SourcePaths == null ||
                     firmwareVersionsToDiffArgumentsList.SourcePaths.Any(x =>
                         string.IsNullOrEmpty(x))))
                {
                    Console.WriteLine($"A null or empty target or source value was provided; target: {firmwareVersionsToDiffArgumentsList.TargetPath}");
                    throw new ArgumentException(
                        $"A null or empty target or source value was provided; target: {firmwareVersionsToDiffArgumentsList.TargetPath}",
                        nameof(argv));
                }

                // Each source becomes its own (source, target) tuple, so one target with three
                // sources yields three independent diff jobs; an empty source list passes
                // validation but adds no jobs.
                foreach (var sourcePath in firmwareVersionsToDiffArgumentsList.SourcePaths)
                {
                    diffArgsList.Add((sourcePath, firmwareVersionsToDiffArgumentsList.TargetPath));
                }
            }

            // ConcurrentBag lets the parallel workers add results without locking; its enumeration
            // order need not match insertion order, so the write order can vary between runs.
            var overallResult = new ConcurrentBag<DiffResultData>();
            Console.WriteLine($"Preparing to diff up to {diffArgsList.Count} files, if applicable");

            var sw = new Stopwatch();
            sw.Start();
            // Run the diff algorithm on the specified inputs
            try
            {
                // Each pair runs on the thread pool, and a null or empty result adds nothing.
                // Worker exceptions surface as an AggregateException, which goes to
                // UnwrapAndThrowAggregateException and is rethrown as is if that call returns.
                Parallel.ForEach(diffArgsList, p =>
                {
                    try
                    {
                        var result = RunDiffAlgorithmForSourceAndTargetPath(p.Item1, p.Item2, _diffGenerator, buildType);
                        if (result != null && result.Count > 0)
                        {
                            foreach (var diffResultData in result)
                            {
                                overallResult.Add(diffResultData);
                            }
                        }
                    }
                    catch (AggregateException ex)
                    {
                        ex.UnwrapAndThrowAggregateException();
                        throw;
                    }
                });
            }
            catch (AggregateException ex)
            {
                ex.UnwrapAndThrowAggregateException();
                throw;
            }

            // The timing covers only the diff phase, not the file writes that follow.
            sw.Stop();
            Console.WriteLine(
                $"{overallResult.Count} diffs generated in {sw.ElapsedMilliseconds} milliseconds.");

            // Write the results to a file in the output directory
            foreach (var outputData in overallResult)
            {
                // Writes run sequentially on the calling thread after all diffs finish, so no file
                // is written if any diff throws.
                WriteOutputFile(outputDirectory, outputData, _directoryService);
            }

            return argv;
        }

        /// <summary>
        /// Builds the filename from the result metadata, replaces any existing file at that path,
        /// and writes one JSON line holding DiffVersion 1 and the bitstream converted by
        /// ToHexString with an empty separator argument.
        /// </summary>
        private static void WriteOutputFile(
            string outputDirectory,
            DiffResultData result,
            IDirectoryService directoryService)
        {
            // Create a filename with this format:
            // 0.0.01.0074-0.0.01.0073-d02-5-Dev-1.diff [0 - source version - major.minor.release.build]
            //                                          [1 - target version - major.minor.release.build]
            //                                          [2 - some string sourced from fw1 filename]
            //                                          [3 - incremental version] [4 - optional, "-Dev" to indicate dev or "-Prod" for prod]
            //                                          [5 - compression algorithm enumeration]
            string devOrProdSuffix = string.Empty;
            // When the metadata has no build type the suffix stays empty; Encrypted gives -Prod
            // and any other value gives -Dev.
            if (result.DifferenceFileMetadata.BuildType.HasValue)
            {
                devOrProdSuffix = result.DifferenceFileMetadata.BuildType.Value ==
                                  FirmwareEncryptionType.Encrypted
                    ? "-Prod"
                    : "-Dev";
            }

            // Create some string to append to make unique
            // This is to accommodate the cases where multiple updates are being generated to the same version release number (b012-011)
            //     or in development are they are all at the same version number
            // It will not be included in firmware pairing; however, this ensures uniqueness if multiple update files have been generated
            //     between 2 specific versions - aa-bb and aa-bb2 or aa-bb and aa-bb3, but it does make it more readable and intuitive
            var stringToAppendForUniqueness = result.DifferenceFileMetadata.FirmwareImageFileName.Split('.').First();

            // Example: if the versions render as 1.0 and 1.1, the image file is fw.bin, the
            // incremental id is 5 and the build is Encrypted, the name is
            // 1.0-1.1-fw-5-Prod-1.diff. The uniqueness part is the image filename up to its first
            // dot, and the trailing 1 is the constant interpolated as {1}.
            var outputFilename =
                $"{result.DifferenceFileMetadata.SourceVersion}-{result.DifferenceFileMetadata.TargetVersion}-{stringToAppendForUniqueness}-{result.DifferenceFileMetadata.IncrementalId}{devOrProdSuffix}-{1}.diff";

            var outputPath = Path.Combine(outputDirectory, outputFilename);

            // Deleting first makes the new content replace the old rather than merge with it; when
            // two results produce the same name, the one written later is kept.
            if (directoryService.FileExists(outputPath))
            {
                directoryService.DeleteFile(outputPath);
            }

            Console.WriteLine($"Writing file {outputPath}");

            using (var outputStream = directoryService.CreateFile(outputPath))
            {
                using (var writer = new StreamWriter(outputStream))
                {
                    var json = JsonConvert.SerializeObject(
                        new
                        {
                            DiffVersion = 1,
                            DiffBitstream = result.DiffBitstream.ToHexString(string.Empty)
                        });

                    writer.WriteLine(json);
                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// The generator receives the target before the source, and restrictToBuildType is passed
        /// through unchanged, which is null for B.
        /// </summary>
        private static IReadOnlyCollection<DiffResultData> RunDiffAlgorithmForSourceAndTargetPath(
            string sourcePath,
            string targetPath,
            IFirmwareUpdatePackageFilesDiffGenerator differ,
            FirmwareEncryptionType? restrictToBuildType = null)
        {
            return differ.GetAvailableDifferenceBitstreamsBetweenFirmwareReleases(
                targetPath,
                sourcePath,
                restrictToBuildType);
        }

        /// <summary>
        /// Matching is case-insensitive: P maps to Encrypted, D to Unencrypted, and B matches but
        /// leaves the type null; any other text returns false with null. A null string throws,
        /// because Equals is called on it.
        /// </summary>
        internal static bool TryMatchBuildType(
            string buildType,
            out FirmwareEncryptionType? encryptionType)
        {
            encryptionType = null;
            if (buildType.Equals("P", StringComparison.OrdinalIgnoreCase))
            {
                encryptionType = FirmwareEncryptionType.Encrypted;
                return true;
            }

            if (buildType.Equals("D", StringComparison.OrdinalIgnoreCase))
            {
                encryptionType = FirmwareEncryptionType.Unencrypted;
                return true;
            }

            if (buildType.Equals("B", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
