/*
 * Reads the parameter map from a file under the common data path the first time AllParameters is
 * read, and keeps the array for later reads. The Fitting, Audiology and Engineering views filter
 * that array by identity type, and each view is cached on first use, so every one of them triggers
 * the load. When the constructor is given no directory service or serializer, it supplies
 * defaults; the default serializer decrypts a protobuf data unit.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;

namespace PRINOZO.TeldeLia.Parameters.Transformations
{
    public class MdaParameterMapProvider : IMdaParameterMapProvider
    {
        private readonly ICommonDataPath _commonDataPath;
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<MdaParameterMapEntity> _serializer;
        private MdaParameterEntity[]? _allParameters;
        private MdaParameterEntity[]? _fittingParameters;
        private MdaParameterEntity[]? _audiologyParameters;
        private MdaParameterEntity[]? _engineeringParameters;

        public IEnumerable<MdaParameterEntity> AllParameters
        {
            get
            {
                if (_allParameters is null)
                {
                    // For example, a common data path of "C:\Data" gives
                    // "C:\Data\MdaParameterMap\MdaParameterMap.md".
                    string parameterMapPath = Path.Combine(_commonDataPath.GetCommonDataPath(), "MdaParameterMap", "MdaParameterMap.md");
                    var mdaParameterMap = _serializer.DeserializeFromFile(parameterMapPath, _directoryService);
                    _allParameters = mdaParameterMap.Parameters;
                }

                return _allParameters!;
            }
        }

        /// <summary>
        /// The filter runs once per type; later reads return the cached array.
        /// </summary>
        public IEnumerable<MdaParameterEntity> FittingParameters => _fittingParameters ??= GetParametersOfType(MdaIdentityType.Fitting);

        public IEnumerable<MdaParameterEntity> AudiologyParameters => _audiologyParameters ??= GetParametersOfType(MdaIdentityType.Audiology);

        public IEnumerable<MdaParameterEntity> EngineeringParameters => _engineeringParameters ??= GetParametersOfType(MdaIdentityType.Engineering);

        public MdaParameterMapProvider(
            ICommonDataPath commonDataPath,
            IDirectoryService? directoryService = null,
            ISerializer<MdaParameterMapEntity>? serializer = null,
            ICategorizedLogger? categorizedLogger = null)
        {
            // The logger is bound to this class's category and is used only by the default
            // serializer.
            categorizedLogger ??= Logger.Common().BindCategory(this);
            _commonDataPath = commonDataPath;
            _directoryService = directoryService ?? DirectoryService.Common;
            // A protobuf serializer is wrapped in a data-unit serializer for the map definition,
            // and WithEncryption is then applied to that wrapper.
            _serializer = serializer ?? new DataUnitSerializer<MdaParameterMapEntity>(MdaParameterMapDataUnitDefinition.Common, new GpbSerializer<MdaParameterMapEntity>(), categorizedLogger).WithEncryption();
        }

        public MdaParameterEntity[] GetParametersOfType(MdaIdentityType identityType)
        {
            // Entries keep their file order, and a fresh array is built on every direct call.
            return AllParameters.Where(ap => ap.MdaType == identityType).ToArray();
        }
    }
}
