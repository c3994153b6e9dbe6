/*
 * Carries the requested source format into the converter factory, which picks the one converter
 * whose compatibility check accepts that format.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    public class FirmwareDefinitionConverterCreationContext
    {
        public SupportedSourceFormat Format { get; private set; }

        public FirmwareDefinitionConverterCreationContext(SupportedSourceFormat format)
        {
            Format = format;
        }
    }
}
