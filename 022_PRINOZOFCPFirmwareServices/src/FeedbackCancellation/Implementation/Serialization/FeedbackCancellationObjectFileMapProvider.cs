/*
 * Loads the table that maps firmware configuration versions to feedback-cancellation source
 * filenames from an XML file under the assets folder. Load falls back to the common directory
 * service and a YAX serializer when none are injected. It deserializes a list of entities and keys
 * the dictionary by the parsed version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using YAXLib.Attributes;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Serialization
{
    [YAXSerializableType]
    public class FeedbackCancellationObjectFileEntity
    {
        /// <summary>
        /// The XML element names differ from the property names: Version holds the text given to
        /// FirmwareConfigurationVersion.Parse, and InputFilename holds the mapped filename.
        /// </summary>
        [YAXSerializeAs("Version")]
        public string FirmwareConfigurationVersion { get; set; }

        [YAXSerializeAs("InputFilename")]
        public string SourceFilename { get; set; }
    }

    public static class FeedbackCancellationObjectFileMapProvider
    {
        public const string FeedbackCancellationDirectory = "FBC";
        public static readonly string MapFilepath = System.IO.Path.Combine(FeedbackCancellationDirectory, "FeedbackCancellationObjectFileMap.xml");

        public static Dictionary<FirmwareConfigurationVersion, string> Load(string assetsFolder, IDirectoryService directoryService = default, ISerializer<List<FeedbackCancellationObjectFileEntity>> serializer = default)
        {
            directoryService = directoryService ?? DirectoryService.Common;
            serializer = serializer ?? new YaxSerializer<List<FeedbackCancellationObjectFileEntity>>();
                
            // For assetsFolder "Assets" the path is Assets, FBC and
            // FeedbackCancellationObjectFileMap.xml joined with the platform separator; the stream
            // is disposed when Load returns.
            using var contentStream = directoryService.OpenReadFile(System.IO.Path.Combine(assetsFolder, MapFilepath));
            
            // ToDictionary throws if two entries parse to the same version.
            var map = serializer
                .Deserialize(contentStream)
                .ToDictionary(e => FirmwareConfigurationVersion.Parse(e.FirmwareConfigurationVersion),
                    e => e.SourceFilename);

            return map;
        }
    }
}
