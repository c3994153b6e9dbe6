/*
 * Supplies the embedded XML resource name and the output file name for the acoustic parameter name
 * definitions, so that the base class can read that list from the assembly resource and write it
 * into the data unit folder. The parameterless constructor wires in the default services: a YAX
 * serializer reads the XML, and a data-unit serializer that wraps a GPB serializer writes the
 * output and logs under this type's category.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters
{
    public class AcousticParameterWriter
        : DataUnitWriterBase<List<AcousticParamNameDefinition>>
    {
        protected override string ResourceName => "PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.AcousticParameterSource.xml";

        protected override string OutputFilename => "AcousticParameterMapping.gpb";

        public AcousticParameterWriter()
            : this
            (
                AssemblyService.Common,
                DirectoryService.Common,
                new YaxSerializer<List<AcousticParamNameDefinition>>(),
                new DataUnitSerializer<List<AcousticParamNameDefinition>>
                (
                    AcousticParametersDataUnitDefinition.Common,
                    new GpbSerializer<List<AcousticParamNameDefinition>>(),
                    Logger.Common().BindCategory(typeof(AcousticParameterWriter))
                )
            )
        {
        }

        /// <summary>
        /// The services may be null, in which case the base falls back to the common instances. The
        /// two serializers must not be null, and the acoustic data-unit definition is always the
        /// common one.
        /// </summary>
        public AcousticParameterWriter(IAssemblyService assemblyService, IDirectoryService directoryService,
            ISerializer<List<AcousticParamNameDefinition>> readSerializer,
            ISerializer<List<AcousticParamNameDefinition>> writeSerializer)
            : base(readSerializer, writeSerializer, assemblyService, directoryService, AcousticParametersDataUnitDefinition.Common)
        {
        }
    }
}
