/*
 * Decrypts and parses a firmware update package's manifest XML once, in the constructor, into
 * read-only values: firmware version, logical parameter interface version, AFS filesystem version,
 * per-file AFS metadata, and script and package capability bit indexes. Version quirks adjust the
 * parsed version and the integrity-check flag before any caller sees them. After construction, the
 * two public query methods intersect the stored capability bits with a source device's bits to
 * pick a package format version or a set of script opcodes. Any parse or validation failure is
 * logged and rethrown from the constructor, so no instance ever exists half-built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    /// <summary>
    /// <para> A snapshot based metadata wrapper for examining a firmware update package's
    /// manifest.xml. This class provides an abstraction between different firmware update package manifests.</para>
    /// 
    /// <para> Thread-safe and immutable. </para>
    /// </summary>
    public class PackageManifestMetadata : IPackageManifestMetadata, IDeviceFirmwareUpdatePackageVersions
    {
        /// <summary>
        /// For Piccolo protocol version 0.3.3.4, firmware platform 9.2.12, one of our production client devices, a <see cref="DfuBeginCommand"/> with
        /// a value of <see cref="DfuUpdateType.Dfu"/> was our last known DFU method before it was removed in >=0.3.3.16 due to performing
        /// both parsing of FWI file to userspace and executing its scripts within the RDSP.
        /// </summary>
        private readonly Version MinimumTargetUpdatePackagePiccoloProtocolVersion = Version.Parse("0.3.3.4");

        /// <summary>
        /// Piccolo protocol targets greater than or equal to this version with firmware platform types >= 11 were updated with our capabilities
        /// calculation in the FwiFirmwareUpdateCommands, which increased the max capability bit count from 128 to 256. This caused stream
        /// overflows while parsing existing MSL firmware with the 13.0.*.0.0 and 14.0.*.0.0 DFU targets, which are smaller than 256 bits.
        /// Adding in a default MSL filesystem capability array is one workaround that allows downgrades without requring a way to retrieve the
        /// manifest.xml for these specific  target versions.
        /// </summary>
        private readonly Version TargetPackageProtocolVersionWithDfuCapabilities = Version.Parse("0.4.1.1");

        /// <summary>Piccolo 0.3.1.2 MSL DFU targets don't have integrity check capabilities.</summary>
        private static readonly FirmwareVersion AftonIntegrityCheckBugWorkaroundCutoffVersion = FirmwareVersion.Parse("10.0.0.16.0");

        /// <summary>
        /// Provides a default set of script capabilities for DFU target update packages with Piccolo protocol versions between
        /// the bounds of 0.3.3.4 and 0.3.3.16.
        /// </summary>
        private static readonly HashSet<int> _legacyManifestFileScriptCapabilities = Enum.GetValues(typeof(DfuGetScriptCapabilities))
                                                                                         .Cast<DfuGetScriptCapabilities>()
                                                                                         .Where(x => (int) x < 9)
                                                                                         .Select(val => (int) val)
                                                                                         .ToHashSet();
        /// <summary>
        /// Element and attribute names looked up in the manifest XML; the "dfu" node holds the
        /// script, package and image capability children.
        /// </summary>
        private const string RootCapabilityNodeName = "dfu";
        private const string ScriptString = "script";
        private const string PackageString = "package";
        private const string ImageString = "image";
        private const string CapabilitiesAttributeString = "capabilities";
        private const string IntegrityCheckAttributeString = "integrity_check";
        private const string AfsElementString = "afs";
        private const string PiccoloProtocolVersionElementString = "piccolo_protocol_version";
        private const string AfsFileElementString = "File";
        /// <summary>
        /// Capability attributes hold comma-separated integers, each one a byte of a bit mask that
        /// ConvertCommaSeparatedValuesIntoIntegerCollection expands into bit indexes.
        /// </summary>
        private const char ListSeparator = ',';

        private readonly ICategorizedLogger _logger;
        private readonly IDirectoryService _directoryService;
        /// <summary>
        /// Script capability bit indexes from the manifest, or the legacy defaults; null when the
        /// manifest's script capabilities attribute is missing or empty, which makes
        /// GetSupportedScriptOpcodesInCommonWith throw.
        /// </summary>
        private readonly IReadOnlyCollection<int> _scriptCapabilities;

        /// <inheritdoc />
        public string ManifestFilePath { get; }

        /// <inheritdoc />
        public FirmwareVersion FirmwareVersion { get; }

        /// <inheritdoc />
        public IReadOnlyDictionary<int, ManifestAfsFileMetadata> ContextFilesAfsMetadata { get; }

        /// <inheritdoc />
        public IReadOnlyDictionary<FileTypeIds, IReadOnlyCollection<ManifestAfsFileMetadata>> AfsFilesMetadataExceptContexts { get; }

        /// <inheritdoc />
        public Version AfsVersion { get; }

        /// <inheritdoc />
        public Version ContextFilesMajorMinorFormatVersion { get; }

        /// <inheritdoc />
        public ILogicalParameterInterfaceVersion LogicalParameterInterfaceVersion { get; }

        /// <inheritdoc />
        public bool SupportsIntegrityChecks { get; }

        /// <inheritdoc />
        public IReadOnlyCollection<int> PackageFormatVersionCapabilityBits { get; }

        /// <summary>
        /// Primary constructor which parses a manifest.xml file found at the provided file path.
        /// </summary>
        /// <param name="manifestPath">Path to the manifest.xml encrypted file.</param>
        /// <param name="logger">The logger to use for informational messages throughout the object's lifecycle.</param>
        /// <param name="directoryService">An optional IDirectoryService implementation, such as an FCP one for unit testing purposes.</param>
        public PackageManifestMetadata(string manifestPath, ICategorizedLogger logger, IDirectoryService directoryService = null)
        {
            // Arguments are checked before any file access; a null directory service falls back to
            // DirectoryService.Common, so only the logger and path are required.
            ManifestFilePath = manifestPath.ThrowIfNullOrEmpty(nameof(manifestPath));
            _directoryService = directoryService ?? DirectoryService.Common;
            _logger = logger.ThrowIfNull(nameof(logger));

            try
            {
                // The resolved encrypted path is what gets opened and logged, while the catch at
                // the end logs the caller's original manifestPath.
                var filePath = _directoryService.FindEncryptedFilePath(manifestPath);
                _logger.Info($"Attempting to read and parse manifest at path: {filePath}");

                // Both streams are disposed at the end of the try block; XElement.Load reads the
                // whole decrypted stream first, so nothing reads them afterwards.
                using var manifestFile = _directoryService.OpenReadFile(filePath);
                using var decryptedManifestStream = DataEncryptor.Decrypt(manifestFile);

                var xmlFile = XElement.Load(decryptedManifestStream);

                // A missing root "version" attribute makes Attribute return null and .Value throw,
                // which the outer catch logs and rethrows.
                var packageSemanticVersion = xmlFile.Attribute("version").Value;
                // BuildID is optional: a missing element gives null, TryParse returns false, and
                // the parsed version keeps its own Build value.
                var validBuild = ushort.TryParse(xmlFile.Element(XName.Get("BuildID"))?.Value, out var buildNumber);
                FirmwareVersion = FirmwareVersion.Parse(packageSemanticVersion);

                // When a valid BuildID differs from the Build part of the version attribute, the
                // BuildID wins; the property is changed in place on the parsed FirmwareVersion.
                if (validBuild && FirmwareVersion.Build != buildNumber)
                    FirmwareVersion.Build = buildNumber;

                try
                {
                    // The parent directory name of the manifest is read as a version, e.g.
                    // ".../8_4_0_5_120/manifest.xml" gives "8.4.0.5.120"; any parse failure here
                    // is swallowed by the inner catch.
                    var directorySplits = filePath.Split(Path.DirectorySeparatorChar);

                    // At least three segments are needed so that Length - 2 names a directory and
                    // not the root or the file itself.
                    if (directorySplits != null && directorySplits.Length > 2)
                    {
                        var targetVersion = FirmwareVersion.Parse(directorySplits[directorySplits.Length - 2].Replace('_', '.'));
                        var quirkyBuildSmurfV2Version = FirmwareVersion.Parse("8.4.0.5.120");

                        // Only this exact pair is rewritten: a manifest reporting 8.4.0.5.0 that
                        // sits in an 8_4_0_5_120 directory takes the directory's version; every
                        // other combination keeps the manifest version.
                        if (targetVersion.Equals(quirkyBuildSmurfV2Version) && FirmwareVersion.Equals(FirmwareVersion.Parse("8.4.0.5.0")))
                            FirmwareVersion = quirkyBuildSmurfV2Version;
                    }
                }
                catch (Exception)
                {
                    /* informational only.*/
                }

                // lpi_version must be a direct child of the root; if it is absent, .Value throws
                // and construction fails.
                LogicalParameterInterfaceVersion = new LogicalParameterInterfaceVersion(xmlFile.Element("lpi_version").Value);

                // Capabilities must be read after FirmwareVersion is final because
                // ReadCapabilitiesFromManifestXml logs it and picks legacy defaults from the
                // protocol version.
                var capabilities = ReadCapabilitiesFromManifestXml(xmlFile);
                _scriptCapabilities = capabilities.ScriptCommands;
                PackageFormatVersionCapabilityBits = capabilities.FilesystemCommands;
                // The manifest's integrity flag may be overridden just below, so
                // SupportsIntegrityChecks is only final after the platform check.
                SupportsIntegrityChecks = capabilities.IntegrityChecksEnabled;

                // Quirk: MSL builds v13.0.*.0.0 and v14.0.*.0.0 don't have integrity check/DeleteFilesInPartition capabilities
                if (FirmwareVersion.FirmwarePlatform == FirmwarePlatform.Mozart && FirmwareVersion.CompareTo(AftonIntegrityCheckBugWorkaroundCutoffVersion) < 0)
                    SupportsIntegrityChecks = false;

                // Throws when the afs node, its version or its File children are missing or
                // malformed, so the dictionaries below are built from validated entries.
                var afsMetadataFiles = ReadAfsFileMetadataFromXml(xmlFile);

                // Context files in DORMEREX format files always have same version, so we will select the first value
                ContextFilesAfsMetadata = afsMetadataFiles
                                          .Where(x => x.FileType == FileTypeIds.ContextData)
                                          .ToDictionary(x => x.Id, x => x);

                // Non-context files are grouped by type, so several files of one type share a
                // single key; ToDictionary above, by contrast, throws if two context files share
                // an Id.
                AfsFilesMetadataExceptContexts = afsMetadataFiles
                                                 .Where(x => x.FileType != FileTypeIds.ContextData)
                                                 .GroupBy(x => x.FileType)
                                                 .ToDictionary(
                                                     x => x.Key,
                                                     x => (IReadOnlyCollection<ManifestAfsFileMetadata>) x.ToList().AsReadOnlyCollection());

                // First throws when the manifest has no ContextData files, so a package without
                // context files fails construction here.
                ContextFilesMajorMinorFormatVersion = ContextFilesAfsMetadata.First().Value.FileFormatVersion;
                // Every other context file must carry the same major.minor format version as the
                // chosen one; e.g. versions 3.1 and 3.2 together cause the ArgumentException
                // below.
                var invalidContextFile = ContextFilesAfsMetadata.Values.FirstOrDefault(x => x.FileFormatVersion != ContextFilesMajorMinorFormatVersion);

                if (invalidContextFile != null)
                {
                    _logger.Error(
                        $"Target context file ID {invalidContextFile.Id} had version {invalidContextFile.FileFormatVersion}, which doesn't match at least one other context file's version. They should all match.");
                    throw new ArgumentException(
                        $"The manifest.xml file of the target update package for version {FirmwareVersion} had conflicting Major and Minor versions for AFS context files. They should all match.",
                        nameof(manifestPath));
                }

                // The afs node was already checked for a single instance and a parsable version in
                // ReadAfsFileMetadataFromXml, so this parse is expected to succeed.
                AfsVersion = Version.Parse(GetDescendantNodeAttributeValueByName(xmlFile, AfsElementString, "version"));
            }
            catch (Exception exc)
            {
                // Every failure in the constructor, including those from helper methods, is logged
                // here once with the original path and rethrown unchanged with throw; so the stack
                // trace is kept.
                _logger.Error($"Caught {exc.Message} attempting to read manifest package attributes at path: {manifestPath}.", exc);
                throw;
            }
        }

        /// <inheritdoc />
        public IHasPackageFormatVersion GetMostRecentPackageFormatVersionInCommonWith(IReadOnlyCollection<int> sourcePackageFormatCapabilities)
        {
            // Fails when either side is null or empty or the two share no bit; package format bits
            // come from the manifest, or {1} for legacy packages.
            if (!TryGetAreAnyCapabilitiesInCommon(PackageFormatVersionCapabilityBits, sourcePackageFormatCapabilities, out var capabilitiesInCommon))
            {
                _logger.Error($"Update package {FirmwareVersion} and the set of supported package capabilities were distinct sets with no overlap. Something is likely wrong in one of the sets.");
                throw new ArgumentException($"Update package {FirmwareVersion} and the source device had no package capabilities in common.");
            }

            // Omit capability checks if this package is for a platform that doesn't support them.
            if (!SupportsIntegrityChecks)
                capabilitiesInCommon = capabilitiesInCommon.Where(x => x < 2).AsReadOnlyCollection();

            // The highest package format version is derived from the remaining bit indexes; no
            // result means the filtered intersection maps to no known version.
            if (!DfuGetPackageCapabilitiesV1Command.TryGetHighestSupportedPackageFormatVersionFromCapabilityBits(
                capabilitiesInCommon,
                out var packageVersion))
            {
                _logger.Error("No matching supported versions available, something is likely wrong in the manifest.");
                throw new ArgumentException($"No compatible package format versions available for update package {FirmwareVersion} and this device.");
            }

            return new HasPackageFormatVersion(packageVersion);
        }

        /// <inheritdoc />
        public IReadOnlyCollection<DfuGetScriptCapabilities> GetSupportedScriptOpcodesInCommonWith(IReadOnlyCollection<int> sourceScriptCapabilities)
        {
            // Opcodes must be both offered by the package and reported by the source device; a
            // null _scriptCapabilities fails here.
            if (!TryGetAreAnyCapabilitiesInCommon(_scriptCapabilities, sourceScriptCapabilities, out var capabilitiesInCommon))
            {
                _logger.Error($"Update package {FirmwareVersion} and the set of supported script capability opcodes were distinct sets with no overlap. Something is likely wrong in one of the sets.");
                throw new ArgumentException($"Update package {FirmwareVersion} and the source device had no script opcode capabilities in common.");
            }

            // The common bit indexes are mapped to script commands; bits that map to no command
            // can leave the result empty even though the intersection was not.
            var commandsInOrder = ScriptCapabilities.GetScriptCommandsFromCapabilities(capabilitiesInCommon, _logger)
                                                    .AsReadOnlyCollection();

            // An empty mapping is treated the same as no overlap, so callers always receive at
            // least one opcode or an exception.
            if (commandsInOrder.Count == 0)
            {
                _logger.Error($"Update package {FirmwareVersion} and the set of supported script capability opcodes were distinct sets with no overlap. Something is likely wrong in one of the sets.");
                throw new ArgumentException($"Update package {FirmwareVersion} and the source device had no script opcode capabilities in common.");
            }

            return commandsInOrder;
        }

        /// <summary>
        /// Attempts to find the intersection collection of capabilities from both provided collections.
        /// </summary>
        /// <param name="targetPackageCapabilities">The target capabilities or script commands.</param>
        /// <param name="sourceDeviceCapabilities">The source capabilities.</param>
        /// <param name="capabilitiesInCommon">An ordered collection of bit indexes which represent a target offered capability that we also support.</param>
        /// <returns>True if there were any capabilities in common, otherwise false.</returns>
        private bool TryGetAreAnyCapabilitiesInCommon(
            IReadOnlyCollection<int> targetPackageCapabilities,
            IReadOnlyCollection<int> sourceDeviceCapabilities,
            out IReadOnlyCollection<int> capabilitiesInCommon)
        {
            // The out value stays null on every false return caused by missing input, so callers
            // must check the return value before using it.
            capabilitiesInCommon = null;

            if (targetPackageCapabilities == null || targetPackageCapabilities.Count == 0)
                return false;

            if (sourceDeviceCapabilities == null || sourceDeviceCapabilities.Count == 0)
                return false;

            // Intersect yields distinct values in the order of the source device's collection,
            // e.g. source {3, 0, 1} with target {0, 1} gives {0, 1}.
            capabilitiesInCommon = sourceDeviceCapabilities.Intersect(targetPackageCapabilities).AsReadOnlyCollection();
            return capabilitiesInCommon.Count > 0;
        }

        /// <summary>
        /// Returns script bit indexes, package format bit indexes and the manifest's integrity
        /// flag; either collection can be null when its attribute is missing or empty.
        /// </summary>
        private (IReadOnlyCollection<int> ScriptCommands, IReadOnlyCollection<int> FilesystemCommands, bool IntegrityChecksEnabled) ReadCapabilitiesFromManifestXml(
            XElement manifestXmlDocument)
        {
            // Some update packages may not be compatible/updated for Piccolo Protocol version 0.3.3.16 checks.
            // If the node was not present but we had the correct Piccolo protocol version only, we will use the default
            // legacy capabilities. Otherwise, blow up as something is incorrect with the update package.
            var capabilitiesElement = manifestXmlDocument?.Descendants(RootCapabilityNodeName).FirstOrDefault();

            // Without a dfu node the outcome depends only on the piccolo_protocol_version child,
            // which must occur exactly once directly under the root or Single throws.
            if (capabilitiesElement == null)
            {
                _logger.Info($"No capability information was included in the manifest for the target version {FirmwareVersion}.");

                var piccoloProtocolVersion = Version.Parse(manifestXmlDocument.Elements(PiccoloProtocolVersionElementString).Single().Value);

                if (piccoloProtocolVersion < MinimumTargetUpdatePackagePiccoloProtocolVersion)
                {
                    _logger.Error($"The target firmware version {FirmwareVersion} supports Piccolo protocol version {piccoloProtocolVersion}, which is too old to perform a DFU to.");
                    throw new InvalidOperationException($"Cannot perform a DFU to a target firmware version {FirmwareVersion} which uses Piccolo protocol version {piccoloProtocolVersion}, it is too old.");
                }

                if (piccoloProtocolVersion >= TargetPackageProtocolVersionWithDfuCapabilities)
                {
                    _logger.Error($"The target firmware version {FirmwareVersion} supports Piccolo protocol version {piccoloProtocolVersion}, but is missing the <dfu> element in the manifest file xml.");
                    throw new ArgumentException(
                        $"The target firmware version {FirmwareVersion} supports Piccolo protocol version {piccoloProtocolVersion}, but is missing the <dfu> element in the manifest file xml.",
                        nameof(manifestXmlDocument));
                }

                // Some older firmware update packages are missing important bits for compatibility detection. In the absence of being able to compare them
                // to the device's capabilities, we will handcraft the commands to the best of our ability based on experience.
                return (_legacyManifestFileScriptCapabilities, new[] {1}, false);
            }

            _logger.Info($"The package for the update to target version {FirmwareVersion} does contain a capabilities element in its manifest.");

            // Each lookup searches all descendants of the dfu node and throws if an element name
            // occurs more than once; a missing element or attribute yields null.
            var scriptCapabilities = GetDescendantNodeAttributeValueByName(capabilitiesElement, ScriptString, CapabilitiesAttributeString);
            var packageCapabilities = GetDescendantNodeAttributeValueByName(capabilitiesElement, PackageString, CapabilitiesAttributeString);
            var integrityCheckAttributeValue = GetDescendantNodeAttributeValueByName(capabilitiesElement, ImageString, IntegrityCheckAttributeString);

            var scriptCapabilitiesCollection = ConvertCommaSeparatedValuesIntoIntegerCollection(scriptCapabilities);
            var packageCapabilitiesCollection = ConvertCommaSeparatedValuesIntoIntegerCollection(packageCapabilities);

            bool integrityChecksEnabled = false;

            // A missing or empty integrity_check attribute leaves checks disabled; bool.TryParse
            // accepts "true" or "false" in any letter case, and other text only logs a warning.
            if (!string.IsNullOrEmpty(integrityCheckAttributeValue))
            {
                if(!bool.TryParse(integrityCheckAttributeValue, out var enabled))
                    _logger.Warn($"The package for version {FirmwareVersion} had a value for the integrity check element, but we couldn't parse it as a bool. We won't enable this check. Value: {integrityCheckAttributeValue}.");
                else
                {
                    _logger.Info($"The package for version {FirmwareVersion} has integrity check enabled attribute value: {enabled} from its package manifest.");
                    integrityChecksEnabled = enabled;
                }
            }

            if (scriptCapabilitiesCollection != null && scriptCapabilitiesCollection.Count > 0)
                _logger.Info($"The package for version {FirmwareVersion} supports script capability bits {scriptCapabilitiesCollection.Select(i => (byte) i).ToHexString(" ")} from its package manifest.");

            if (packageCapabilitiesCollection != null && packageCapabilitiesCollection.Count > 0)
                _logger.Info($"The package for version {FirmwareVersion} supports package capability bits {packageCapabilitiesCollection.Select(i => (byte) i).ToHexString(" ")} from its package manifest.");

            // The tuple order matters: the constructor reads ScriptCommands, FilesystemCommands
            // and IntegrityChecksEnabled by name from this result.
            return (scriptCapabilitiesCollection, packageCapabilitiesCollection, integrityChecksEnabled);
        }

        /// <summary>
        /// Builds one ManifestAfsFileMetadata per File element under the single afs node,
        /// validating the node's version first and throwing ArgumentException on any missing or
        /// unparsable value.
        /// </summary>
        private IReadOnlyCollection<ManifestAfsFileMetadata> ReadAfsFileMetadataFromXml(XElement manifestXmlDocument)
        {
            // Per our most recent packages, we only need to verify the File elements.
            var afsElement = manifestXmlDocument.Descendants(AfsElementString).SingleOrDefault();

            // SingleOrDefault throws if the manifest holds more than one afs element, and yields
            // null when there is none.
            if (afsElement == null)
            {
                _logger.Error($"No root AFS node was found in {FirmwareVersion}'s manifest.xml document. The AFS version of the target image cannot be determined, so a DFU cannot be performed.");
                throw new ArgumentException($"The target update package {FirmwareVersion} does not contain the required <afs ..> XML element, so the version of the target firmware's filesystem cannot be determined.");
            }

            // Root afs element has a version attribute per schem, which matches the version of the File attribute
            var versionAttr = afsElement.Attribute("version").Value;

            // An absent version attribute makes .Value throw just above, so this branch only
            // handles an attribute that is present but empty.
            if (string.IsNullOrEmpty(versionAttr))
            {
                _logger.Error($"The root AFS node found in {FirmwareVersion}'s manifest.xml didn't have the expected Version attribute. The filesystem version cannot be determined.");
                throw new ArgumentException($"The root AFS node found in {FirmwareVersion}'s manifest.xml didn't have the expected Version attribute. The filesystem version cannot be determined.");
            }

            // The parsed value is discarded; this only proves the string parses, and the
            // constructor parses it again for AfsVersion.
            if (!Version.TryParse(versionAttr, out var _))
            {
                _logger.Error($"The root AFS node found in {FirmwareVersion}'s manifest.xml had the Version attribute with value {versionAttr}, but it could not be parsed. The filesystem version cannot be determined.");
                throw new ArgumentException($"The root AFS node found in {FirmwareVersion}'s manifest.xml had the Version attribute with value {versionAttr}, but it could not be parsed. The filesystem version cannot be determined.");
            }

            var afsFileMetadataNodes = afsElement.Descendants(AfsFileElementString);

            // Count() enumerates the descendants once here; the Select below enumerates them
            // again.
            if (afsFileMetadataNodes.Count() == 0)
            {
                _logger.Error($"No <File ..> XML nodes were found as descendants of the root AFS node for update package {FirmwareVersion}.");
                throw new ArgumentException($"The target update package {FirmwareVersion} does not contain the required <File ..> XML elements to determine AFS file compatibility.");
            }

            return afsFileMetadataNodes
                   .Select(x =>
                    {
                        // Any absent attribute makes .Value throw before the emptiness check,
                        // which therefore only catches attributes present with empty text.
                        var name = x.Attribute("name").Value;
                        var id = x.Attribute("id").Value;
                        var type = x.Attribute("type").Value;
                        var version = x.Attribute("version").Value;
                        var revision = x.Attribute("revision").Value;
                        var length = x.Attribute("length").Value;
                        var preservable = x.Attribute("preservable").Value;

                        if (string.IsNullOrEmpty(name) ||
                            string.IsNullOrEmpty(id) ||
                            string.IsNullOrEmpty(type) ||
                            string.IsNullOrEmpty(version) ||
                            string.IsNullOrEmpty(revision) ||
                            string.IsNullOrEmpty(length) ||
                            string.IsNullOrEmpty(preservable))
                        {
                            _logger.Error($"A required attribute value of {x.Document} was null for package {FirmwareVersion}.");
                            throw new ArgumentException($"A required attribute value of {x.Document} was null for package {FirmwareVersion}.");
                        }

                        // All numeric attributes use culture-sensitive int.TryParse, and
                        // preservable must be "true" or "false" in any case; one bad value rejects
                        // the whole package.
                        if (!int.TryParse(id, out var parsedId) ||
                            !int.TryParse(type, out var parsedType) ||
                            !int.TryParse(version, out var parsedMajor) ||
                            !int.TryParse(revision, out var parsedMinor) ||
                            !int.TryParse(length, out var parsedLength) ||
                            !bool.TryParse(preservable, out var parsedPreservable))
                        {
                            _logger.Error($"A required attribute value from package {FirmwareVersion} could not be converted from a string to a value for element {x.Document}.");
                            throw new ArgumentException($"A required attribute value from package {FirmwareVersion} could not be converted from a string to a value for element {x.Document}.");
                        }

                        // The version attribute becomes the major and revision the minor part,
                        // e.g. version="2" revision="5" gives 2.5; the type integer is cast to
                        // FileTypeIds without a range check.
                        return new ManifestAfsFileMetadata(
                            name,
                            parsedId,
                            (FileTypeIds) parsedType,
                            new Version(parsedMajor, parsedMinor),
                            parsedLength,
                            parsedPreservable);
                    })
                   .AsReadOnlyCollection();
        }

        /// <summary>
        /// Returns null when the element or attribute is absent, but throws when elementName
        /// matches more than one descendant at any depth.
        /// </summary>
        private static string GetDescendantNodeAttributeValueByName(XElement ancestor, string elementName, string attributeName)
        {
            var node = ancestor.Descendants(elementName).SingleOrDefault();
            return node?.Attribute(attributeName)?.Value;
        }

        /// <summary>
        /// Treats each comma-separated integer as one byte of a little-endian bit mask and returns
        /// the set of bit indexes that are 1; empty or null input returns null, not an empty set.
        /// </summary>
        private static IReadOnlyCollection<int> ConvertCommaSeparatedValuesIntoIntegerCollection(string commaSeparatedValues)
        {
            if (string.IsNullOrEmpty(commaSeparatedValues))
                return null;

            // RemoveEmptyEntries drops empty items such as the one in "1,,2"; int.Parse below
            // still throws on non-numeric text such as "a".
            var stringValues = commaSeparatedValues.Split(new[] {ListSeparator}, StringSplitOptions.RemoveEmptyEntries);

            if (stringValues == null || stringValues.Length == 0)
                return null;

            var converted = stringValues.Select(val => int.Parse(val, CultureInfo.InvariantCulture)).ToArray();

            HashSet<int> bitIndexesToReturn = new HashSet<int>();

            // Only the low 8 bits of each value count, so 256 contributes nothing; e.g. "3,128"
            // gives bits 0 and 1 from 3 and bit 1*8+7 = 15 from 128, returning {0, 1, 15}.
            for (int i = 0; i < converted.Length; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    if (((converted[i] >> j) & 1) == 1)
                    {
                        int bitOffset = i * 8 + j;
                        bitIndexesToReturn.Add(bitOffset);
                    }
                }
            }

            // The HashSet removes duplicates but has no defined order;
            // TryGetAreAnyCapabilitiesInCommon takes its order from the source device's collection
            // instead.
            return bitIndexesToReturn;
        }
    }
}
