/*
 * Holds a settable list of processor paths, a check for whether any exist, and a lookup of the
 * path compatible with a given source and target firmware version.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor
{
    public interface IPostProcessorData
    {
        List<ProcessorPath> ProcessorPaths { get; set; }
        bool HasPaths();
        ProcessorPath GetCompatiblePath(FirmwareVersion sourceVersion, FirmwareVersion targetVersion);
    }
}
