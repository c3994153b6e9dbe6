/*
 * Bundles a source format with the firmware release paths to search; the path discovery factory
 * matches the format to a source provider and passes these paths to that provider's Search call.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    public class FirmwareDefinitionPathDiscoveryContext
    {
        public SupportedSourceFormat Format { get; }
        public IEnumerable<string> FirmwareReleasePaths { get; }

        public FirmwareDefinitionPathDiscoveryContext(SupportedSourceFormat format, IEnumerable<string> firmwareReleasePaths)
        {
            Format = format;
            FirmwareReleasePaths = firmwareReleasePaths;
        }
    }
}
