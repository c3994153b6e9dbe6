/*
 * Registers the acoustic parameter definition map as a component of every EA model creation
 * context. Each time the framework asks for one, the factory builds a new map from the fixed
 * mapping file name and whatever directory service it was constructed with.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel.AcousticTranslations.Implementation;
using PRINOZO.Common.Serialization;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Factory
{
    /// <summary>
    /// Creates the map of acoustic parameter definitions, read from the AcousticParameterSource
    /// file under the common data path when first used.
    /// </summary>
    public class AcousticParamNameToDefinitionMapFactory : ComponentFactory<EAModelCreationContext>
    {
        public const string AcousticParameterMappingFileName = "AcousticParameterSource.xml";

        private readonly IDirectoryService _directoryService;

        /// <summary>
        /// The directory service is optional; null is stored and passed to the map unchanged.
        /// </summary>
        public AcousticParamNameToDefinitionMapFactory(IDirectoryService directoryService = null)
        {
            _directoryService = directoryService;
        }

        public override bool IsComponentSupportedFor(EAModelCreationContext context) => true;

        public override Type ComponentType => typeof(IAcousticParamNameToDefinitionMap);

        public override object CreateComponent(EAModelCreationContext context)
        {
            // Nothing is cached here, so every call yields a separate map instance.
            return new AcousticParamNameToDefinitionMap(AcousticParameterMappingFileName, _directoryService);
        }
    }
}
