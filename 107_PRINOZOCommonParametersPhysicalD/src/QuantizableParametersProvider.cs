/*
 * Reads the names of the quantizable parameters from a data unit file under the common data path
 * and keeps the list in the application cache. The constructor takes each collaborator from its
 * argument or from a shared default, and only commonDataPath is required.
 * GetQuantizableParameterNames looks up one fixed entry in a cache named after this class. Only
 * when that entry is missing does it call ReadParameterList, which builds the file path,
 * deserializes the collection through the directory service and keeps just the names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.PhysicalDefinitions.Entity;
using PRINOZO.Common.Serialization;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    ///     Provides a collection of logical parameters that can be quantized.
    /// </summary>
    public class QuantizableParametersProvider : IQuantizableParametersProvider
    {
        private readonly ICommonDataPath _commonDataPath;
        private const string DataUnitExtension = ".md";
        private readonly IApplicationCache _applicationCache;
        private readonly IDirectoryService _directoryService;
        private readonly IDataUnitDefinition _dataUnitDefinition;
        private readonly ISerializer<QuantizableParameterCollectionEntity> _serializer;

        /// <summary>
        ///     Initializes a new instance of the <see cref="QuantizableParametersProvider" /> class.
        /// </summary>
        /// <param name="commonDataPath">The <see cref="ICommonDataPath" /> instance.</param>
        /// <param name="logger">The <see cref="Logger" /> instance to use.</param>
        /// <param name="directoryService">The <see cref="IDirectoryService" /> instance.</param>
        /// <param name="dataUnitDefinition">The <see cref="IDataUnitDefinition" /> instance.</param>
        /// <param name="applicationCacheOverride">The <see cref="IApplicationCache" /> instance.</param>
        /// <param name="serializer">The <see cref="ISerializer{T}" /> instance.</param>
        public QuantizableParametersProvider(ICommonDataPath commonDataPath, Logger? logger = null, IDirectoryService? directoryService = null, IDataUnitDefinition? dataUnitDefinition = null, IApplicationCache? applicationCacheOverride = null, ISerializer<QuantizableParameterCollectionEntity>? serializer = null)
        {
            this._directoryService = directoryService ?? DirectoryService.Common;
            // This is the one required dependency and is checked with ThrowIfNull; every other
            // argument falls back to a shared default.
            this._commonDataPath = commonDataPath.ThrowIfNull(nameof(commonDataPath));
            this._applicationCache = applicationCacheOverride ?? ApplicationCache.Common;

            // The category-bound logger is used only to build the default serializer, so it goes
            // unused when a serializer is passed in.
            var categorizedLogger = (logger ?? Logger.Common()).BindCategory(this);
            this._dataUnitDefinition = dataUnitDefinition ?? QuantizableParametersDataUnitDefinition.Common;
            // The default serializer is a QuantizableParametersSerializer over a GpbSerializer,
            // wrapped by WithEncryption.
            this._serializer = serializer ?? QuantizableParametersSerializer.CreateForEncryptedGpbSerialization(categorizedLogger);
        }

        /// <inheritdoc />
        public IReadOnlyList<string> GetQuantizableParameterNames()
        {
            // The key is the fixed string "Parameters" and does not depend on the data path, so
            // instances that share an application cache also share one list. The file is read only
            // on a cache miss, and later calls return the cached list.
            return this._applicationCache
                       .GetCache<string, IReadOnlyList<string>>(nameof(QuantizableParametersProvider), 1)
                       .AddOrGetExisting(
                           "Parameters",
                           () => this.ReadParameterList());
        }

        private IReadOnlyList<string> ReadParameterList()
        {
            // The data unit name is used both as the folder and as the file stem. For example,
            // with data path D and name N the path is D/N/N.md.
            var filePath = Path.Combine(this._commonDataPath.GetCommonDataPath(), this._dataUnitDefinition.Name, FormattableString.Invariant($"{this._dataUnitDefinition.Name}{DataUnitExtension}"));

            // The names keep their order from the file, and duplicates are kept. An empty
            // Parameters collection yields an empty list.
            return this._serializer
                       .DeserializeFromFile(filePath, this._directoryService)
                       .Parameters.SelectToList(x => x.Name);
        }
    }
}
