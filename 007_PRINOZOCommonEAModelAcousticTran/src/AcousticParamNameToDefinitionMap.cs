/*
 * Reads a list of acoustic parameter definitions from a file and exposes them as a dictionary
 * keyed by parameter name. The constructor only stores the file name and chooses default services
 * when none are passed. The default serializer is a data-unit serializer over a GPB serializer,
 * with encryption applied. Nothing is read until ParamNameToDefinitionMap is first accessed; the
 * loaded dictionary is then cached for the object's lifetime.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using Path = System.IO.Path;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class AcousticParamNameToDefinitionMap : IAcousticParamNameToDefinitionMap
    {
        private readonly string _acousticParameterMappingFileName;
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<List<AcousticParamNameDefinition>> _serializer;
        private IDictionary<string, AcousticParamNameDefinition> _paramNameToDefinitionMap;
        /// <summary>
        /// Not assigned in the constructor; it must be supplied through dependency injection before
        /// the map is first read.
        /// </summary>
        [NeedsDependency] private readonly ICommonDataPath _commonDataPath;

        public AcousticParamNameToDefinitionMap(
            string acousticParameterMappingFileName,
            IDirectoryService directoryService = null, 
            ISerializer<List<AcousticParamNameDefinition>> serializer = null)
        {
            _acousticParameterMappingFileName = 
                acousticParameterMappingFileName.ThrowIfNullOrEmpty(nameof(acousticParameterMappingFileName));

            _directoryService = directoryService ?? DirectoryService.Common;

            _serializer = serializer ??
                          new DataUnitSerializer<List<AcousticParamNameDefinition>>(
                              AcousticParametersDataUnitDefinition.Common,
                              new GpbSerializer<List<AcousticParamNameDefinition>>(),
                              Logger.Common().BindCategory(typeof(AcousticParamNameToDefinitionMap))).WithEncryption();
        }
        
        private IDictionary<string, AcousticParamNameDefinition> DeserializeMappingDictionary()
        {
            // The file path is the common data path, then an "AcousticParameters" folder, then the
            // stored file name.
            var mappingFilePath = Path.Combine(_commonDataPath.GetCommonDataPath(), "AcousticParameters", _acousticParameterMappingFileName);
            
            // ToDictionary throws when two definitions share a ParameterName, so duplicate names
            // in the file fail the first lookup.
            return (IDictionary<string, AcousticParamNameDefinition>) _serializer.DeserializeFromFile(mappingFilePath, _directoryService).ToDictionary(definition => definition.ParameterName).ToReadOnlyDictionary();
        }

        /// <summary>
        /// If loading throws, the cache stays null and the next access tries the file again.
        /// </summary>
        public IDictionary<string, AcousticParamNameDefinition> ParamNameToDefinitionMap =>
            _paramNameToDefinitionMap ?? (_paramNameToDefinitionMap = DeserializeMappingDictionary());
    }
}
