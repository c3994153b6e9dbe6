/*
 * Picks the logical firmware metadata converter for a source format from the converter types that
 * the assembly service finds in the assembly declaring the converter interface. The instances are
 * created lazily on first use and then cached for the life of the factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    public class LogicalFirmwareMetadataConverterFactory : ComponentFactory<FirmwareDefinitionConverterCreationContext>
    {
        private IEnumerable<ILogicalFirmwareMetadataConverter> _converters;
        private readonly IAssemblyService _assemblyService;

        private IEnumerable<ILogicalFirmwareMetadataConverter> Converters =>
            _converters ??
            (_converters =
                _assemblyService.CreateInstancesInAssembly<ILogicalFirmwareMetadataConverter>(
                    typeof(ILogicalFirmwareMetadataConverter).Assembly));

        public override Type ComponentType => typeof(ILogicalFirmwareMetadataConverter);

        public LogicalFirmwareMetadataConverterFactory(IAssemblyService assemblyService = null)
        {
            // A null argument falls back to the shared AssemblyService.Common.
            _assemblyService = assemblyService ?? AssemblyService.Common;
        }

        public override object CreateComponent(FirmwareDefinitionConverterCreationContext context)
        {
            // SingleOrDefault throws if two converters claim the same format; if none does, it
            // returns null, which is handled below.
            var converter = Converters.SingleOrDefault(instance => instance.IsCompatibleWithFormat(context.Format));

            if (converter == null)
            {
                throw new InvalidOperationException("Source format not supported");
            }

            return converter;
        }

        public override bool IsComponentSupportedFor(FirmwareDefinitionConverterCreationContext context)
        {
            // True when at least one converter accepts the format; CreateComponent can still throw
            // if more than one does.
            return Converters.Any(c => c.IsCompatibleWithFormat(context.Format));
        }
    }
}
