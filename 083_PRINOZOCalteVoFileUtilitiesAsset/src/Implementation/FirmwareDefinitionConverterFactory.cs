/*
 * Resolves the single IFirmwareDefinitionConverter that reports compatibility with a requested
 * source format, drawing from every implementation created by reflection over the current
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    public class FirmwareDefinitionConverterFactory : ComponentFactory<FirmwareDefinitionConverterCreationContext>
    {
        private IEnumerable<IFirmwareDefinitionConverter> _converters;

        /// <summary>
        /// Instances are created on first use and cached; later calls reuse the same converter
        /// objects.
        /// </summary>
        private IEnumerable<IFirmwareDefinitionConverter> Converters => _converters ?? (_converters = ReflectionUtilities.CreateInstancesInCurrentAssembly<IFirmwareDefinitionConverter>());

        public override bool IsComponentSupportedFor(FirmwareDefinitionConverterCreationContext context)
        {
            return Converters.Any(c => c.IsCompatibleWithFormat(context.Format));
        }

        public override Type ComponentType => typeof(IFirmwareDefinitionConverter);


        public override object CreateComponent(FirmwareDefinitionConverterCreationContext context)
        {
            // SingleOrDefault throws if two converters accept the format, and yields null when
            // none does, which is turned into the exception below.
            var firmwareDefinitionConverter = Converters.SingleOrDefault(instance => instance.IsCompatibleWithFormat(context.Format));

            if (firmwareDefinitionConverter == null)
            {
                throw new InvalidOperationException("Source format not supported");
            }

            return firmwareDefinitionConverter;
        }
    }
}
