/*
 * Read-only pairing of one firmware configuration version with a sequence of source path strings.
 */
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    public interface IFirmwareConversionSource
    {
        FirmwareConfigurationVersion Version { get; }
        IEnumerable<string> SourcePaths { get; }
    }
}
