using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders
{
    public class EmmFeedbackCancellationSourceProvider : EmmFirmwareConversionSourceProviderBase
    {
        public EmmFeedbackCancellationSourceProvider(IDirectoryService directoryService = null, ISerializer<LegacyEmmFirmwareConfigurationsEntity> serializer = null)
            : base(directoryService, serializer)
        {
        }

        protected override IEnumerable<string> GetSourceFilesFromConfigElement(FirmwareConfigurationVersion version, LegacyEmmFirmwareConfigurationsFirmwareConfigurationEntity configuration, string parentFolder)
        {
            // These don't fit easily into our elements/overrides in the configuration.xml. Instead, we'll
            // leverage a secondary feature of the exporter for making changes and manually ensure the FWCs
            // are up to date.
            if (configuration.MaxStableGainCalculations?.FirmwareFilename != null)
            {
                yield return Path.Combine(parentFolder, configuration.MaxStableGainCalculations.FirmwareFilename);
            }
        }
    }
}
