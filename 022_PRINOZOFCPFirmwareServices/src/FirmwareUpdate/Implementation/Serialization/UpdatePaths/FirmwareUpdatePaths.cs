/*
 * In-memory form of the update path table. It provides two lookups: the single path between two
 * versions, and every path that leaves a given version.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths
{
    /// <summary>
    /// A description of all possible firmware update paths
    /// </summary>
    public class FirmwareUpdatePaths 
    {
        public List<FirmwareUpdatePathEntity> UpdatePaths { get; set; } = new List<FirmwareUpdatePathEntity>();

        public const string DefaultFileName = "FirmwareUpdatePaths.xml";


        /// <summary>
        /// SingleOrDefault returns null when no path matches and throws InvalidOperationException
        /// when more than one matches. The table must therefore hold at most one path for each
        /// source and target pair.
        /// </summary>
        public FirmwareUpdatePathEntity GetUpdatePath(FirmwareVersion source, FirmwareVersion target)
        {
            // ReSharper disable once ArrangeStaticMemberQualifier
            return UpdatePaths.SingleOrDefault(path => path.TargetVersion.Equals(target) && path.SourceVersions.Contains(source));
        }

        /// <summary>
        /// Returns a snapshot array, and a source that appears in no path gives an empty array.
        /// </summary>
        public ICollection<FirmwareUpdatePathEntity> AllowedUpdatePathsFrom(FirmwareVersion source)
        {
            return UpdatePaths.Where(path => path.SourceVersions.Contains(source)).ToArray();
        }
    }
}
