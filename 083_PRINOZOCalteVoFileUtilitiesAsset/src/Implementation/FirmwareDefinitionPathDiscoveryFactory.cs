/*
 * Picks the source provider whose SourceFormat equals the context's format and returns the result
 * of its Search over the context's release paths, not the provider itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    public class FirmwareDefinitionPathDiscoveryFactory : ComponentFactory<FirmwareDefinitionPathDiscoveryContext>
    {
        private IList<IFirmwareDefinitionSourceProvider> _finders;

        /// <summary>
        /// Providers are found by reflection on first access and kept in a list for reuse.
        /// </summary>
        private IList<IFirmwareDefinitionSourceProvider> Finders => _finders ?? (_finders = ReflectionUtilities.CreateInstancesInCurrentAssembly<IFirmwareDefinitionSourceProvider>().ToList());

        public override bool IsComponentSupportedFor(FirmwareDefinitionPathDiscoveryContext context)
        {
            return Finders.Any(pf => pf.SourceFormat == context.Format);
        }

        public override Type ComponentType => typeof(IFirmwareDefinitionSourceProvider);


        public override object CreateComponent(FirmwareDefinitionPathDiscoveryContext context)
        {
            // Two providers with the same SourceFormat make SingleOrDefault throw; none gives null
            // and the exception below.
            var firmwareDefinitionSourceProvider = Finders.SingleOrDefault(ins => ins.SourceFormat == context.Format);

            if (firmwareDefinitionSourceProvider == null)
            {
                throw new InvalidOperationException("Source format not supported");
            }

            return firmwareDefinitionSourceProvider.Search(context.FirmwareReleasePaths);
        }
    }
}
