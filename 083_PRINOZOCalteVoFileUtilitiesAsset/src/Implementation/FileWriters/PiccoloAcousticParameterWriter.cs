/*
 * Configures AcousticParameterWriter for the Piccolo acoustic parameters, giving it an embedded
 * XML resource name and the output name PiccoloAcousticParameterMapping.md. Entries are read as a
 * list of acoustic parameter name definitions with a YAX serializer. They are written through a
 * GPB-backed data-unit serializer for the acoustic parameters definition.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters
{
    public class PiccoloAcousticParameterWriter : AcousticParameterWriter
    {
        protected override string ResourceName => "PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.PiccoloAcousticParameterSource.xml";
        protected override string OutputFilename => "PiccoloAcousticParameterMapping.md";
        
        /// <summary>
        /// Only a parameterless constructor exists, so the services cannot be injected.
        /// </summary>
        public PiccoloAcousticParameterWriter()
            : base(
                AssemblyService.Common,
                DirectoryService.Common,
                new YaxSerializer<List<AcousticParamNameDefinition>>(),
                new DataUnitSerializer<List<AcousticParamNameDefinition>>(
                    AcousticParametersDataUnitDefinition.Common,
                    new GpbSerializer<List<AcousticParamNameDefinition>>(),
                    Logger.Common().BindCategory(typeof(PiccoloAcousticParameterWriter))
                ).WithEncryption()
            )
        {
        }
    }
}
