/*
 * Drives the refresh cycle that data log services share. A refresh loads either sample data or
 * values read from the device, and then it always recomputes time-dependent statistics.
 * Initialization runs that refresh before any preset data is built. Subclasses supply the
 * parameter list, the loading of sample or read values into their own state, the statistics and
 * the presets. They read the fetched values from the shared _parameterValues field, which the
 * refresh fills.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.VirtualFitting.Features.DataLog;

using ISerializable = PRINOZO.VirtualFitting.ComponentFramework.Data.ISerializable;
using System.IO;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Data.Serialization;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.GlobalData
{
    /// <summary>
    ///     A base service that handles the pattern common to the three data log services.
    /// </summary>
    public abstract class DataLogServiceBase : IDataLogService, ISupportAsyncInitialization
    {
        #region Protected fields

        /// <summary>
        /// Holds the last values fetched by RefreshDataLogAsync. It stays unset until a
        /// non-simulated refresh reaches the device, and LoadData overrides run only after it has
        /// been filled.
        /// </summary>
        protected DigitalInstrumentValues _parameterValues;

        /// <summary>
        /// The constructor does not assign this dependency and it is not required. When it is null,
        /// no device values are read and a non-simulated refresh only recomputes statistics.
        /// </summary>
        [NeedsDependency(Required = false)]
        protected readonly IDigitalParameterAccess _digitalParameterAccess;

        protected readonly IEnumerable<Type>? _serializableTypesOverride;

        [NeedsDependency] private readonly IDataLogFeature _dataLogFeature;
        [NeedsDependency] protected readonly IApplicationCache                 _applicationCache;

        protected readonly bool _isPiccolo;

        protected readonly IDataLogParameterIdProvider _parameterIdProvider;

        #endregion

        #region ISerializable Members

        public abstract void Serialize(Stream target, ISerializationStrategy serializationStrategy);

        public abstract void Deserialize(Stream source, ISerializationStrategy serializationStrategy);
        #endregion

        protected abstract void LoadSampleData();

        protected abstract void LoadData();

        protected abstract void ComputeTimeDependentStatistics();

        protected abstract IReadOnlyCollection<ParameterIdentifier> GetParameterIdentifiers();

        protected abstract void InitializePresetData();

        #region Constructors & Destructor

        protected DataLogServiceBase(bool useSampleLogData, bool isPiccolo, IDataLogParameterIdProvider parameterIdProvider, IEnumerable<Type>? serializableTypesOverride = null)
        {
            IsDataSimulated            = useSampleLogData;
            _isPiccolo                 = isPiccolo;
            _parameterIdProvider       = parameterIdProvider;
            _serializableTypesOverride = serializableTypesOverride;
        }

        #endregion

        public bool IsDataSimulated { get; protected set; }
        public bool IsDataRetrieved { get; protected set; }

        public async Task RefreshDataLogAsync()
        {
            // Simulation takes priority over device access. With IsDataSimulated set, no device
            // read happens even when data logging is enabled.
            if (IsDataSimulated)
            {
                LoadSampleData();
            }
            else if (_digitalParameterAccess != null && _dataLogFeature.IsDataLoggingEnabled.Position)
            {
                DigitalInstrumentValues values = await _digitalParameterAccess.RefreshCachedValuesAsync(GetParameterIdentifiers(), true, true).ConfigureAwait(false);

                _parameterValues = values;

                LoadData();
            }

            // Runs on every path, including when nothing was loaded, so overrides must cope with
            // state left over from an earlier refresh or with no loaded state at all.
            ComputeTimeDependentStatistics();
        }

        public async Task InitializeAsync()
        {
            await RefreshDataLogAsync().ConfigureAwait(false);
            // Presets are initialized after the refresh so they can build on the values and
            // statistics it just loaded.
            InitializePresetData();
        }
    }
}
