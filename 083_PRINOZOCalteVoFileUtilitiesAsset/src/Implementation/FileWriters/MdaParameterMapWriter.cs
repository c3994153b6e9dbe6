/*
 * Sets up the data-unit writer base for the MDA parameter map. The base receives an embedded XML
 * resource name, the output name MdaParameterMap.gpb and the MDA parameter map data unit
 * definition. The parameterless constructor reads with a plain XML serializer, not YAX, and writes
 * through a GPB-backed data-unit serializer for that definition. The second constructor takes all
 * four services for injection.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.Parameters.Transformations;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters
{
    public class MdaParameterMapWriter : DataUnitWriterBase<MdaParameterMapEntity>
    {
        public MdaParameterMapWriter()
            : this(
                AssemblyService.Common,
                DirectoryService.Common,
                new XmlSerializer<MdaParameterMapEntity>(),
                new DataUnitSerializer<MdaParameterMapEntity>(
                    MdaParameterMapDataUnitDefinition.Common,
                    new GpbSerializer<MdaParameterMapEntity>(),
                    Logger.Common().BindCategory(typeof(MdaParameterMapWriter))
                )
            )
        {
        }
        
        /// <summary>
        /// The string is used exactly as given, so it must match the embedded resource's full name.
        /// </summary>
        protected override string ResourceName { get; } =
            "PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.MdaParameterMap.xml";
        protected override string OutputFilename { get; } = "MdaParameterMap.gpb";

        public MdaParameterMapWriter(
            IAssemblyService assemblyService,
            IDirectoryService directoryService,
            ISerializer<MdaParameterMapEntity> readSerializer,
            ISerializer<MdaParameterMapEntity> writeSerializer)
            : base(readSerializer, writeSerializer, assemblyService, directoryService, MdaParameterMapDataUnitDefinition.Common)
        {
        }
    }
}
