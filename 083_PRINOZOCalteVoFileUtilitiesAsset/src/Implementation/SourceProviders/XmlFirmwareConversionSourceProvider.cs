/*
 * Finds fwdef.xml firmware definitions from a mix of folder and file paths and turns them into
 * conversion sources, one per firmware configuration version. Search goes through
 * PackageFwdefsByFirmwareConfigVersion, which collects (configuration version, firmware version,
 * path) tuples from FindAllFirmwareDefinitions and keeps the highest firmware version for each
 * configuration. Folders are walked down through a firmware folder, versioned interface folders
 * and build folders, whose manifests supply the versions. A single file takes its manifest from
 * its parent directory. Folder results are kept in a static single-entry cache keyed by input
 * path.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders
{
    public class XmlFirmwareConversionSourceProvider: IFirmwareDefinitionSourceProvider
    {
        /// <summary>
        /// Matches paths ending in four underscore-separated three-digit groups with an optional
        /// letter prefix and suffix, such as fw_001_002_003_004_x. Subfolders of such folders that
        /// match the five-part pattern are tried as build folders.
        /// </summary>
        private static readonly Regex TnFirmwareFolderRegex = new Regex(@"([a-zA-Z]+_)?\d{3}_\d{3}_\d{3}_\d{3}(_[a-zA-Z]+)?$", RegexOptions.Compiled);
        /// <summary>
        /// Definitions whose manifest version prints as one of these strings are skipped.
        /// </summary>
        private static readonly IReadOnlyList<string> _blacklistedFirmwareVersions = new[]
        {
            "6.200.0.12", "7.200.0.6"
        };

        /// <summary>
        /// Both fields are static, so all instances share them. They hold the last folder result
        /// and the input path it came from. A different input path recomputes the result and
        /// overwrites both fields.
        /// </summary>
        private static List<Tuple<FirmwareConfigurationVersion, FirmwareVersion, string>> _firmwareDefsInDefFolder_Cached = null;
        private static string _firmwareDefsInDefFolder_InputPath_Cached = null;

        private readonly IDirectoryService _directoryService;

        public SupportedSourceFormat SourceFormat => SupportedSourceFormat.Xml;

        /// <summary>
        /// Without a directory service, DirectoryService.Common is used.
        /// </summary>
        public XmlFirmwareConversionSourceProvider(): this(null) { }
        public XmlFirmwareConversionSourceProvider(IDirectoryService directoryService)
        {
            _directoryService = directoryService ?? DirectoryService.Common;
        }

        public IEnumerable<IFirmwareConversionSource> Search(IEnumerable<string> inputPaths)
        {
            // Each source carries the configuration version and a one-element array holding the
            // fwdef path.
            return PackageFwdefsByFirmwareConfigVersion(inputPaths).Select(path => new FirmwareConversionSource(path.Item1, new[] { path.Item3 }));
        }

        public IEnumerable<Tuple<FirmwareConfigurationVersion, FirmwareVersion, string>> PackageFwdefsByFirmwareConfigVersion(IEnumerable<string> inputPaths)
        {
            // Entries with a null configuration version are dropped. For each remaining
            // configuration, the tuple with the highest FirmwareVersion wins.
            return FindAllFirmwareDefinitions(inputPaths)
                .GroupBy(fwdefInfo => fwdefInfo.Item1)
                .Where(configGroups => configGroups.Key != null)
                .Select(configGroups => configGroups.OrderByDescending(fwdefInfo => fwdefInfo.Item2).First());
        }

        /// <summary>
        /// This is an iterator, so inputs are examined only as the result is enumerated. The
        /// InvalidDataException for an unsupported file therefore surfaces during enumeration,
        /// after earlier inputs have already yielded.
        /// </summary>
        private IEnumerable<Tuple<FirmwareConfigurationVersion, FirmwareVersion, string>> FindAllFirmwareDefinitions(IEnumerable<string> inputPaths)
        {
            foreach (var inputPath in inputPaths.Where(p => !string.IsNullOrWhiteSpace(p)))
            {
                if (_directoryService.DirectoryExists(inputPath))
                {
                    var firmwareDefInFirmwareFolder = FindFirmwareDefinitionInFirmwareFolder(inputPath);
                    foreach (var fwdef in firmwareDefInFirmwareFolder)
                    {
                        yield return fwdef;
                    }
                }
                else
                {
                    // Anything that is not an existing directory must end in fwdef.xml
                    // (case-insensitive). Files that the manifest does not report are skipped
                    // without error.
                    if (inputPath.EndsWith("fwdef.xml", StringComparison.OrdinalIgnoreCase))
                    {
                        var fwdef = GetFirmwareDefinitionFromFile(inputPath);
                        if (fwdef != null)
                        {
                            yield return fwdef;
                        }
                    }
                    else
                    {
                        throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Cannot convert file <{0}>. Only fwdef.xml files are supported.", inputPath));
                    }
                }
            }
        }


        private IEnumerable<Tuple<FirmwareConfigurationVersion, FirmwareVersion, string>> FindFirmwareDefinitionInFirmwareFolder(string inputPath)
        {
            if(_firmwareDefsInDefFolder_Cached != null && _firmwareDefsInDefFolder_InputPath_Cached == inputPath)
            {
                return _firmwareDefsInDefFolder_Cached;
            }

            // A folder named firmware (any case) is expanded to its four-part subfolders. Any
            // other folder is itself treated as an interface folder.
            var potentialInterfaceFolders = _directoryService.GetDirectoryName(inputPath).Equals("firmware", StringComparison.OrdinalIgnoreCase) ?
                _directoryService.EnumerateDirectories(inputPath, "*_*_*_*", false).ToList() :
                new List<string> { inputPath };

            var fwdefs = new ConcurrentBag<Tuple<FirmwareConfigurationVersion, FirmwareVersion, string>>();

            // Folders are processed in parallel into a ConcurrentBag, so the result order is not
            // fixed. The later grouping chooses by version, not by order.
            Parallel.ForEach(potentialInterfaceFolders, (folder) =>
            {
                var fwdef = FindFirmwareDefinitionInDefinitionFolder(folder);
                if (fwdef != null)
                {
                    fwdefs.Add(fwdef);
                }
            });

            _firmwareDefsInDefFolder_Cached = fwdefs.ToList();
            _firmwareDefsInDefFolder_InputPath_Cached = inputPath;

            return _firmwareDefsInDefFolder_Cached;
        }

        private Tuple<FirmwareConfigurationVersion, FirmwareVersion, string> FindFirmwareDefinitionInDefinitionFolder(string directory)
        {
            // A versioned folder is expanded to its five-part subfolders. Otherwise the folder
            // itself is tried as a build folder.
            var potentialDefintionFolders = TnFirmwareFolderRegex.IsMatch(directory) ?
                _directoryService.EnumerateDirectories(directory, "*_*_*_*_*", false) :
                new List<string> { directory };

            Tuple <FirmwareConfigurationVersion, FirmwareVersion, string> newestVersion = null;

            foreach(var definitionFolder in potentialDefintionFolders)
            {
                var fwdef = FindFirmwareDefinitionInDefinitionBuildFolder(definitionFolder);
                // Replaces the kept entry when the candidate's FirmwareVersion is higher, the same
                // ordering as the descending FirmwareVersion sort used later.
                if(fwdef != null && (newestVersion == null || Comparer<FirmwareVersion>.Default.Compare(newestVersion.Item2, fwdef.Item2) < 0))
                {
                    newestVersion = fwdef;
                }
            }

            return newestVersion;
        }

        private Tuple<FirmwareConfigurationVersion, FirmwareVersion, string> FindFirmwareDefinitionInDefinitionBuildFolder(string directory)
        {
            // Without a manifest here, the build folder is taken as the parent of the nearest
            // "interface" folder (itself or an ancestor); paths with no such folder yield nothing.
            if(_directoryService.FileExists(Path.Combine(directory, "manifest.xml")) == false)
            {
                // Here the name must equal interface exactly, unlike the case-insensitive firmware
                // check.
                var interfaceFolder = _directoryService.GetDirectoryName(directory) == "interface" ?
                    directory :
                    _directoryService.FindParentDirectoryWithName(directory, "interface");
                if(interfaceFolder == null)
                {
                    return null;
                }

                // From here on, directory is the parent of the interface folder. The manifest is
                // loaded from it and the interface subfolder is searched inside it.
                directory = Path.Combine(interfaceFolder, "..");
            }

            var manifest = FirmwareManifestEntityWrapper.Load(directory);
            // The plain interface location is preferred. The fwdefxml subfolder is used only when
            // the first file does not exist.
            var fwdefPath = new[]
            {
                Path.Combine(directory, "interface", "fwdef.xml"),
                Path.Combine(directory, "interface", "fwdefxml", "fwdef.xml")
            }.FirstOrDefault(p => _directoryService.FileExists(p));

            // A missing fwdef file or a blacklisted version gives null, which both callers drop.
            if (fwdefPath != null && _blacklistedFirmwareVersions.Contains(manifest.Version.ToString()) == false)
            {
                return Tuple.Create(manifest.ConfigurationVersion, manifest.Version, fwdefPath);
            }

            return null;
        }

        /// <summary>
        /// When manifestWrapper is omitted, the manifest is loaded from the file's parent
        /// directory. If the manifest reports that the file does not exist, null is returned.
        /// </summary>
        private Tuple<FirmwareConfigurationVersion, FirmwareVersion, string> GetFirmwareDefinitionFromFile(string filePath, FirmwareManifestEntityWrapper manifestWrapper = null)
        {
            if(manifestWrapper == null)
            {
                manifestWrapper = FirmwareManifestEntityWrapper.Load(_directoryService.GetParentDirectory(filePath));
            }

            if(manifestWrapper.FileExists(filePath) == false)
            {
                return null;
            }

            return Tuple.Create(manifestWrapper.ConfigurationVersion, manifestWrapper.Version, filePath);
        }
    }
}
