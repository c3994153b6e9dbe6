/*
 * Sets up the data-unit writer base for quantizable parameters. The base receives an embedded XML
 * resource name, the output name QuantizableParameters.gpb and the quantizable parameters data
 * unit definition. The parameterless constructor reads the resource as a collection entity with a
 * plain XML serializer. It writes through a GPB-backed data-unit serializer with a category-bound
 * logger. The second constructor accepts all four services for injection.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.PhysicalDefinitions.Entity;
using PRINOZO.Common.Serialization;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters
{
    public class QuantizableParameterWriter : DataUnitWriterBase<QuantizableParameterCollectionEntity>
    {
        public QuantizableParameterWriter()
            : this(
                AssemblyService.Common,
                DirectoryService.Common,
                new XmlSerializer<QuantizableParameterCollectionEntity>(),
                new DataUnitSerializer<QuantizableParameterCollectionEntity>(
                    QuantizableParametersDataUnitDefinition.Common,
                    new GpbSerializer<QuantizableParameterCollectionEntity>(),
                    Logger.Common().BindCategory(typeof(QuantizableParameterWriter))
                )
            )
        {
        }
        
        /// <summary>
        /// The string is used exactly as given, so it must match the embedded resource's full name.
        /// </summary>
        protected override string ResourceName { get; } =
            "PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.QuantizableParameterSource.xml";
        protected override string OutputFilename { get; } = "QuantizableParameters.gpb";

        public QuantizableParameterWriter(
            IAssemblyService assemblyService,
            IDirectoryService directoryService,
            ISerializer<QuantizableParameterCollectionEntity> readSerializer,
            ISerializer<QuantizableParameterCollectionEntity> writeSerializer)
            : base(readSerializer, writeSerializer, assemblyService, directoryService, QuantizableParametersDataUnitDefinition.Common)
        {
        }
    }
}
