/*
 * Sets up the data-unit writer base for parameter transformations. The base receives an embedded
 * XML resource name, the output name LogicalParameterTransformations.gpb and the parameter
 * transformations data unit definition. The parameterless constructor reads with a YAX serializer
 * and writes through a data-unit serializer for that definition, backed by GPB and a
 * category-bound logger. The second constructor lets callers inject all four services instead.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.Parameters.Transformations;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters
{
    public class LogicalParameterTransformationsWriter : DataUnitWriterBase<ParameterTransformationEntity>
    {
        public LogicalParameterTransformationsWriter()
            : this(
                AssemblyService.Common,
                DirectoryService.Common,
                new YaxSerializer<ParameterTransformationEntity>(),
                new DataUnitSerializer<ParameterTransformationEntity>(
                    ParameterTransformationsDataUnitDefinition.Common,
                    new GpbSerializer<ParameterTransformationEntity>(),
                    Logger.Common().BindCategory(typeof(LogicalParameterTransformationsWriter))
                )
            )
        {
        }
        
        /// <summary>
        /// The string is used exactly as given, so it must match the embedded resource's full name.
        /// </summary>
        protected override string ResourceName { get; } =
            "PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.LogicalParameterTransformations.xml";
        protected override string OutputFilename { get; } = "LogicalParameterTransformations.gpb";

        public LogicalParameterTransformationsWriter(
            IAssemblyService assemblyService,
            IDirectoryService directoryService,
            ISerializer<ParameterTransformationEntity> readSerializer,
            ISerializer<ParameterTransformationEntity> writeSerializer)
            : base(readSerializer, writeSerializer, assemblyService, directoryService, ParameterTransformationsDataUnitDefinition.Common)
        {
        }
    }
}
