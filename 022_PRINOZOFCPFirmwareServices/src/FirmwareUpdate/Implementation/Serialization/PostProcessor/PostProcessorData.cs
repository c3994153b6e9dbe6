/*
 * Root of the post-processor XML. It lists the processor paths and provides two lookups: whether
 * any path exists, and the first path that matches a given source and target version.
 */
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using System.Linq;
using System.Xml.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor
{
    public class PostProcessorData : IPostProcessorData
    {
        public const string DefaultFileName = "PostProcessorData.xml";

        public List<ProcessorPath> ProcessorPaths { get; set; } = new List<ProcessorPath>();

        public bool HasPaths()
        {
            return ProcessorPaths != null && ProcessorPaths.Any();
        }

        /// <summary>
        /// The first path whose SourceVersions contains the source and whose TargetVersion equals
        /// the target wins, so list order matters. The result is null when nothing matches or the
        /// list is null.
        /// </summary>
        public ProcessorPath GetCompatiblePath(FirmwareVersion sourceVersion,
                                               FirmwareVersion targetVersion)
        {
            // ReSharper disable once ArrangeStaticMemberQualifier
            var processorPaths = ProcessorPaths;
            return processorPaths?.FirstOrDefault(
                x => x.SourceVersions.Contains(sourceVersion) && targetVersion.Equals(x.TargetVersion));
        }
    }
}
