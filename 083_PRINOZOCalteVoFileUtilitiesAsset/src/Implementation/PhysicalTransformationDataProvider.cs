/*
 * Supplies the physical-definition transformation settings, deserialized from an XML resource
 * embedded in this assembly. The resource is read on the first access to Transformations and the
 * result is cached on the instance. Common gives a lazily created shared instance that uses the
 * default assembly service and the YAX serializer. The constructor lets either dependency be
 * replaced.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    public class PhysicalTransformationDataProvider : IPhysicalTransformationDataProvider
    {
        private readonly ISerializer<PhysicalDefinitionTransformationEntity> _serializer;
        private readonly IAssemblyService _assemblyService;
        /// <summary>
        /// Backing field for Common, set once through ThreadSafe.LazyInit.
        /// </summary>
        private static PhysicalTransformationDataProvider _common;

        public static IPhysicalTransformationDataProvider Common
        {
            get { return ThreadSafe.LazyInit(ref _common, () => new PhysicalTransformationDataProvider()); }
        }

        private PhysicalDefinitionTransformationEntity _transformations;

        /// <summary>
        /// The first access opens the manifest resource, deserializes it and disposes the stream.
        /// Later accesses return the same object without reading the resource again.
        /// </summary>
        public PhysicalDefinitionTransformationEntity Transformations
        {
            get
            {
                if (_transformations == null)
                {
                    // The resource is looked up in the assembly that defines the runtime type,
                    // which can be a derived type's assembly.
                    var currentAssembly = GetType().Assembly;
                    var transformationResourceName = "PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FirmwareConfigurationTransformations.xml";

                    using (var stream = _assemblyService.GetManifestResourceStream(currentAssembly, transformationResourceName))
                    {
                        _transformations = _serializer.Deserialize(stream);
                    }
                }

                return _transformations;
            }
        }

        /// <summary>
        /// When a parameter is null, the shared assembly service or a new YaxSerializer is used in
        /// its place.
        /// </summary>
        public PhysicalTransformationDataProvider(IAssemblyService assemblyService = null, ISerializer<PhysicalDefinitionTransformationEntity> serializer = null)
        {
            _assemblyService = assemblyService ?? AssemblyService.Common;
            _serializer = serializer ?? new YaxSerializer<PhysicalDefinitionTransformationEntity>();
        }
    }
}
