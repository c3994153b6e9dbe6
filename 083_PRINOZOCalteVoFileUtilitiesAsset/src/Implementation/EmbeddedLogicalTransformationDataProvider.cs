/*
 * Supplies logical parameter transformations read from an XML resource embedded in this assembly.
 * The resource is deserialized on first access and then cached per instance. A shared, lazily
 * created instance uses the default assembly service and YAX serializer.
 */
using System.Reflection;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.Parameters.Transformations;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    /// <summary>
    /// An implementation of ILogicalTransformationDataProvider that loads embedded resources
    /// </summary>
    public class EmbeddedLogicalTransformationDataProvider : ILogicalTransformationDataProvider
    {
        /// <summary>
        /// Full manifest resource name; it must match the embedded resource's manifest name
        /// exactly.
        /// </summary>
        private const string Resource = "PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.LogicalParameterTransformations.xml";

        private readonly ISerializer<ParameterTransformationEntity> _serializer;
        private readonly IAssemblyService _assemblyService;
        private static EmbeddedLogicalTransformationDataProvider _common;
        private ParameterTransformationEntity _transformations;

        /// <summary>
        /// Lazily created through ThreadSafe.LazyInit and then reused, so callers of Common share
        /// one instance and its cached transformations.
        /// </summary>
        public static ILogicalTransformationDataProvider Common => ThreadSafe.LazyInit(ref _common, () => new EmbeddedLogicalTransformationDataProvider());

        public ParameterTransformationEntity Transformations
        {
            get
            {
                // Null means not yet loaded; the resource stream is opened only on the first read
                // and disposed right after deserializing.
                if (_transformations == null)
                {
                    var assembly = GetType().Assembly;
                    using (var stream = _assemblyService.GetManifestResourceStream(assembly, Resource))
                    {
                        _transformations = _serializer.Deserialize(stream);
                    }
                }

                return _transformations;
            }
        }

        /// <summary>
        /// Null arguments fall back to AssemblyService.Common and a new YaxSerializer, so either
        /// dependency can be replaced by passing a non-null one.
        /// </summary>
        public EmbeddedLogicalTransformationDataProvider(IAssemblyService assemblyService = null, ISerializer<ParameterTransformationEntity> serializer = null)
        {
            _assemblyService = assemblyService ?? AssemblyService.Common;
            _serializer = serializer ?? new YaxSerializer<ParameterTransformationEntity>();
        }
    }
}
