/*
 * Turns firmware release folders into serialized firmware metadata files and supporting data units
 * under one output folder. Publish first discovers conversion sources for the requested format and
 * filters them by the requested version strings and by the transformation rule set. Each remaining
 * source then goes through conversion, duplicate-parameter merging, rule application and
 * post-processing before it is serialized. The surviving source list then drives the
 * format-specific supporting files: feedback cancellation and real-ear measurement data for Emm
 * and Xml, plus decryption module data for Emm. The feedback cancellation map is built once per
 * instance and shared by both supporting-file paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.Parameters.Transformations;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    public class FirmwareDefinitionsPublisher : IFirmwareDefinitionsPublisher
    {
        private readonly IAssemblyService _assemblyService;
        private readonly IDirectoryService _directoryService;
        private readonly FirmwareDefinitionSerializer _metadataSerializer;
        private readonly IFeedbackCancellationObjectFileMapWriter _fbcMapWriter;
        private readonly ISerializer<LegacyEmmFirmwareConfigurationsEntity> _emmSerializer;
        private readonly ILogicalTransformationDataProvider _logicalTransformationDataProvider;
        private readonly IPhysicalTransformationDataProvider _physicalTransformationDataProvider;

        /// <summary>
        /// Filled on the first Publish call from that call's output path and reused unchanged by
        /// later calls on the same instance; both supporting-file paths hand it to
        /// FeedbackCancellationWriter.
        /// </summary>
        private Dictionary<FirmwareConfigurationVersion, FeedbackCancellationObjectFilePair> FeedbackCancellationToVersionMap { get; set; }

        // Lets have this as default for maintenance simplicity. Please, use the ctor that takes these parameters. Mainly for testing purposes.
        public FirmwareDefinitionsPublisher() : this(AssemblyService.Common, PRINOZO.Common.Serialization.DirectoryService.Common, new FirmwareDefinitionSerializer(), FeedbackCancellationObjectFileMapWriter.Common,
            new XmlSerializer<LegacyEmmFirmwareConfigurationsEntity>(), EmbeddedLogicalTransformationDataProvider.Common, PhysicalTransformationDataProvider.Common)
        {
        }

        public FirmwareDefinitionsPublisher(IAssemblyService assemblyService, IDirectoryService directoryService, FirmwareDefinitionSerializer metadataSerializer, IFeedbackCancellationObjectFileMapWriter fbcMapWriter, 
            ISerializer<LegacyEmmFirmwareConfigurationsEntity> emmSerializer, ILogicalTransformationDataProvider logicalTransformationDataProvider,
            IPhysicalTransformationDataProvider physicalTransformationDataProvider)
        {
            _fbcMapWriter = fbcMapWriter;
            _emmSerializer = emmSerializer;
            _assemblyService = assemblyService;
            _directoryService = directoryService;
            _metadataSerializer = metadataSerializer;
            _logicalTransformationDataProvider = logicalTransformationDataProvider;
            _physicalTransformationDataProvider = physicalTransformationDataProvider;
        }

        public void Publish(IEnumerable<string> firmwareReleasePaths, SupportedSourceFormat format, string outputPath, IEnumerable<string> versionsToGenerate = null)
        {
            // Only a null path sequence and a blank output path are rejected here; an empty path
            // list passes this check.
            if (firmwareReleasePaths == null ||  string.IsNullOrWhiteSpace(outputPath))
            {
                throw new ArgumentException("One or more input parameters are incorrect.");
            }

            if (FeedbackCancellationToVersionMap == null)
            {
                FeedbackCancellationToVersionMap =
                    _fbcMapWriter.GenerateMap(outputPath, true);
            }

            // Materialised once so that discovery and the supporting-file step see the same paths
            // without enumerating the caller's sequence twice.
            var firmwareReleasePathsAsList = firmwareReleasePaths.ToList();
            
            // Must run before GenerateSupportingFiles, because the returned list, already
            // filtered, decides which versions get feedback cancellation and real-ear measurement
            // data.
            var sourcesToGenerate = GenerateFirmwareDefinitions(firmwareReleasePathsAsList, format, outputPath, versionsToGenerate);

            GenerateSupportingFiles(format, outputPath, sourcesToGenerate, firmwareReleasePathsAsList);
        }

        public string GetSchemaVersion()
        {
            return FirmwareMetadata.CurrentVersion;
        }

        /// <summary>
        /// Builds a name-to-version map of the data unit definitions in the assembly that declares
        /// IDataUnitDefinition which can be created through a constructor with no required
        /// parameters.
        /// </summary>
        public Dictionary<string, string> GetDataUnitManifest()
        {
            var dataUnits =
                AssemblyExtensions.GetInstancesUsingConstructorsWithNoRequiredParameters<IDataUnitDefinition>(typeof(IDataUnitDefinition).Assembly);

            // ToDictionary throws if two definitions share a Name.
            return dataUnits.ToDictionary(d => d.Name, d => d.Version().ToString());
        }

        private void GenerateSupportingFiles(SupportedSourceFormat format, string outputPath, List<IFirmwareConversionSource> sourcesToGenerate,  List<string> firmwareReleasePathsAsList)
        {
            // Formats other than Emm and Xml get no feedback cancellation, real-ear
            // measurement or decryption data, only the four data units below.
            switch (format)
            {
                case SupportedSourceFormat.Emm:
                    ProcessSupportingFilesFromStaticLegacy(firmwareReleasePathsAsList, sourcesToGenerate, outputPath);
                    break;
                case SupportedSourceFormat.Xml:
                    ProcessSupportingFilesFromT3(sourcesToGenerate, outputPath);
                    break;
            }

            // These four writers run for every format, after any format-specific files, and each
            // writes its data unit into outputPath.
            new MdaParameterMapWriter().WriteDataUnit(outputPath);
            new AcousticParameterWriter().WriteDataUnit(outputPath);
            new QuantizableParameterWriter().WriteDataUnit(outputPath);
            new LogicalParameterTransformationsWriter().WriteDataUnit(outputPath);
        }

        private List<IFirmwareConversionSource> GenerateFirmwareDefinitions(List<string> firmwareReleasePaths, SupportedSourceFormat format, string outputPath, IEnumerable<string> versionsToGenerate)
        {
            // One rule set serves the whole call: it excludes sources in the filter below and
            // transforms each remaining metadata object.
            var ruleset = new TransformationRuleCollection(_assemblyService, _physicalTransformationDataProvider.Transformations, _logicalTransformationDataProvider.Transformations);

            var sources = GetFirmwareSourcesForFormat(format, firmwareReleasePaths);

            var converter = GetConverterForFormat(format);

            // Post-processors are created once and applied to every source in array order.
            var postProcessors = ReflectionUtilities.CreateInstancesInCurrentAssembly<IMetadataPostProcessor>().ToArray();

            // A null versionsToGenerate keeps every discovered version; otherwise a source stays
            // only if its Version.String appears in the list exactly, for example "1.2.3" only
            // when the list holds that string. Sources the rule set marks for exclusion are
            // dropped either way.
            var sourcesWithVersionToGenerate = sources.Where(s => (versionsToGenerate == null || versionsToGenerate.Contains(s.Version.String)) && !ruleset.IsSourceToBeExcluded(s)).ToList();

            foreach (var source in sourcesWithVersionToGenerate)
            {
                var metadata = converter.CreateFirmwareMetadata(source);
                // Stamping the source version here means the rules, post-processors and serializer
                // all work with the same version.
                metadata.FirmwareConfigurationVersion = source.Version;

                // Duplicates are merged before the rule set runs, so the rules act on
                // de-duplicated parameter lists.
                MergeDuplicateParameters(metadata);

                var context = new MetadataTransformationContext(metadata, source.Version);

                ruleset.ApplyTo(context);
                
                foreach (var postProcessor in postProcessors)
                {
                    postProcessor.UpdateMetadataProperties(metadata, source.Version.FirmwarePlatform);
                }
                
                _metadataSerializer.Serialize(outputPath, metadata, source.Version);
            }

            return sourcesWithVersionToGenerate;
        }

        /// <summary>
        /// For each source, looks in the firmware manifest beside its first source file for a ".o"
        /// file under downloadable_modules/rem. Only the first match becomes a real-ear measurement
        /// input, and sources without one get none. Feedback cancellation data is written for every
        /// source version regardless.
        /// </summary>
        private void ProcessSupportingFilesFromT3(List<IFirmwareConversionSource> sources, string outputPath)
        {
            var rawImageProvider = new SharedConversionRealEarMeasurementSourceProvider();
            foreach (var source in sources)
            {
                // The manifest is loaded from the parent directory of the first source path, so a
                // source with no paths makes First throw.
                var fwmEntity = FirmwareManifestEntityWrapper.Load(_directoryService.GetParentDirectory(source.SourcePaths.First()), 
                    null, null, "downloadable_modules", true);

                var remFolder = Path.Combine("downloadable_modules", "rem");
                var remBinPath = fwmEntity.FindFilesInFolderWithExtension(remFolder, ".o").FirstOrDefault();

                if (remBinPath != null)
                {                    
                    rawImageProvider.AddResult(new FirmwareConversionSource(source.Version, new[] { remBinPath }));
                }
            }

            var versionsToGenerate = sources.Select(s => s.Version);
            var fbcFileWriter = new FeedbackCancellationWriter(outputPath,
                versionsToGenerate, FeedbackCancellationToVersionMap, _directoryService);
            fbcFileWriter.Save();

            using (var measurementFileWriter = new RealEarMeasurementWriter(outputPath, rawImageProvider.Results))
            {
                measurementFileWriter.Save();
            }
        }

        /// <summary>
        /// Writes feedback cancellation data for the generated versions, real-ear measurement data
        /// from .emm files whose version was generated, and decryption module data from the first
        /// release path.
        /// </summary>
        private void ProcessSupportingFilesFromStaticLegacy(List<string> firmwareReleasePaths, List<IFirmwareConversionSource> firmwareDefinitionSources, string outputPath)
        {
            // Version strings are kept in a set so the .emm sources below can be matched against
            // the generated definitions by string.
            var versionsToGenerate = firmwareDefinitionSources.ToHashSet(s => s.Version.String);

            //need only emm firmware path to process real ear measurment data
            
            var emmFilePaths = _directoryService.EnumerateFilesWithExtension(firmwareReleasePaths, ".emm").ToList();

            var versions = firmwareDefinitionSources.Select(s => s.Version);

            var fbcFileWriter = new FeedbackCancellationWriter(outputPath, versions, FeedbackCancellationToVersionMap, _directoryService); 

            fbcFileWriter.Save();

            var emmrawImageProvider = new EmmRealEarMeasurementSourceProvider(_directoryService, _emmSerializer);
            
            // Only .emm sources whose version string matches a generated firmware definition get
            // measurement data.
            var emmSourcesToGenerate = emmrawImageProvider.GetFirmwareConversionSources(emmFilePaths).Where(s => versionsToGenerate.Contains(s.Version.String)); 

            using (var measurementFileWriter = new RealEarMeasurementWriter(outputPath, emmrawImageProvider.AttachOutputFilename(emmSourcesToGenerate)))
            {
                measurementFileWriter.Save();
            } 

            // Decryption module data is read from the first release path alone; an empty path list
            // makes First throw.
            var decryptDataPath = Path.Combine(firmwareReleasePaths.First(), "DecryptionModuleData");

            var decryptionModuleWriter = new DecryptionModuleDataWriter();
            decryptionModuleWriter.ProcessDecryptionModuleMetadataInFolder(decryptDataPath, outputPath);                       
        }

        /// <summary>
        /// Within each memory bank, compares every pair of differently named blocks whose byte
        /// ranges coincide or overlap. It removes from the second block any parameter with the same
        /// name, byte offset, byte size and element count as one in the first. Each pair is visited
        /// in both orders and removal happens on the first visit, so the copy that is kept is the
        /// one in the block enumerated earlier.
        /// </summary>
        public static void MergeDuplicateParameters(FirmwareMetadata metadata)
        {
            foreach (var bank in metadata.MemoryBanks)
            {
                foreach (var sourceBlock in bank.MemoryBlocks)
                {
                    // Blocks with the same name, including the block itself, are never compared.
                    var matchingBlocks = bank.MemoryBlocks.Where(block => block.Name != sourceBlock.Name);
                    foreach (var matchingBlock in matchingBlocks)
                    {
                        // The start in bytes uses the bank word size, while the end adds the
                        // block's size in words times its own bytes per word. Example: word size
                        // 2, offset 10, and 4 words of 2 bytes give the range 20 to 28.
                        var sourceBlockByteStart = bank.WordSize*sourceBlock.Offset;
                        var matchingBlockByteStart = bank.WordSize*matchingBlock.Offset;

                        var sourceBlockByteEnd = sourceBlockByteStart + sourceBlock.SizeInWords*sourceBlock.BytesPerWord;
                        var matchingBlockByteEnd = matchingBlockByteStart + matchingBlock.SizeInWords*matchingBlock.BytesPerWord;

                        var blocksAreEqual = sourceBlockByteStart == matchingBlockByteStart && sourceBlockByteEnd == matchingBlockByteEnd;

                        // Ranges are half-open: a block starting at 24 overlaps 20 to 28, but a
                        // block starting at 28 does not.
                        var blocksHaveOverlap = (sourceBlockByteStart <= matchingBlockByteStart &&
                                                 matchingBlockByteStart < sourceBlockByteEnd) ||
                                                (matchingBlockByteStart <= sourceBlockByteStart &&
                                                 sourceBlockByteStart < matchingBlockByteEnd);

                        var comparableBlocks = blocksAreEqual || blocksHaveOverlap;

                        if (!comparableBlocks)
                        {
                            continue;
                        }

                        foreach (var sourceParameter in sourceBlock.Parameters)
                        {
                            // verify that a parameter with the same name exists in the second block
                            var matchingParameter =
                                matchingBlock.Parameters.FirstOrDefault(x => x.Name == sourceParameter.Name);

                            if (matchingParameter == null)
                            {
                                continue;
                            }

                            // Offsets are absolute bytes within the bank, so one parameter stored
                            // at different word offsets in two overlapping blocks can still match.
                            // Example: a block at byte 20 with word offset 2 and 2 bytes per word
                            // gives 24, and a block at byte 24 with word offset 0 also gives 24.
                            var sourceParameterByteOffset = sourceBlockByteStart +
                                                            sourceParameter.WordOffset*sourceBlock.BytesPerWord;
                            var matchingParameterByteOffset = matchingBlockByteStart +
                                                              matchingParameter.WordOffset*matchingBlock.BytesPerWord;

                            // we are OK if we have two parameters with the same name, the same byte offset, but different bit patterns
                            var isExactDuplicate = sourceParameterByteOffset == matchingParameterByteOffset &&
                                                   sourceParameter.ByteSize == matchingParameter.ByteSize &&
                                                   sourceParameter.Elements.Count == matchingParameter.Elements.Count;

                            if (isExactDuplicate)
                            {
                                // Only the matching block loses the parameter; the source block
                                // keeps its copy.
                                matchingBlock.Parameters.Remove(matchingParameter);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the component factory for the discovery component that fits the format and paths; a
        /// component of any other type makes the cast throw.
        /// </summary>
        private static IEnumerable<IFirmwareConversionSource> GetFirmwareSourcesForFormat(
            SupportedSourceFormat format, IEnumerable<string> firmwareReleasePaths)
        {
            var context = new FirmwareDefinitionPathDiscoveryContext(format, firmwareReleasePaths);
            var factory = new FirmwareDefinitionPathDiscoveryFactory();
            var component = factory.CreateComponent(context);
            return (IEnumerable<IFirmwareConversionSource>) component;
        }

        /// <summary>
        /// The converter is chosen by format alone, through the same factory pattern.
        /// </summary>
        private static IFirmwareDefinitionConverter GetConverterForFormat(SupportedSourceFormat format)
        {
            var context = new FirmwareDefinitionConverterCreationContext(format);
            var factory = new FirmwareDefinitionConverterFactory();
            var converter = factory.CreateComponent(context);
            return (IFirmwareDefinitionConverter) converter;
        }
    }
}
