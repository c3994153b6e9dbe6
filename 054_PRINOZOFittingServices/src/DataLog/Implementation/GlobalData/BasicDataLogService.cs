/*
 * Turns raw data-log parameter values into aid usage statistics: active time, time since reset,
 * usage dates, battery changes and battery life, average daily use and per-preset usage shares. It
 * can also fill the same properties with simulated sample values. The constructor builds one
 * preset object per base and hidden index, an all-preset average preset and optional sub-services.
 * Deserialize restores flags and raw values, runs either LoadSampleData or LoadData, and then
 * restores each preset from its stored bytes. LoadData hands raw values to the sub-services and
 * then calls ComputeTimeDependentStatistics, which RecalculateStatistics also calls for live data.
 * Most derived values are held at zero until HasSufficientData is true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Fitting.Services.DataLog.GlobalData;
using PRINOZO.Fitting.Services.DataLog.Implementation.PresetData;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.DataLog;
using PRINOZO.FCP.FirmwareServices.DataLog;
using PRINOZO.FCP.Parameters.Interfaces;
using System.Runtime.CompilerServices;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.GlobalData
{
    public class BasicDataLogService : DataLogServiceBase, IBasicDataLogService, ICommitFeatureChangesListener
    {
        /// <summary>
        /// Simulated data covers 60 days of 14 hours, which is 840 logged hours; the sample battery
        /// count and the time since reset are derived from that product.
        /// </summary>
        private const int SimulatedDaysOfUse = 60;
        private const int SimulatedHoursPerDay = 14;
        /// <summary>
        /// Used as the divisor of an integer division in LoadSampleBatteryData, so a value of zero
        /// throws DivideByZeroException when sample data is loaded.
        /// </summary>
        private readonly int _simulatedBatteryLifeInHours;
        /// <summary>
        /// HasSufficientData compares the hours since the last reset against this threshold.
        /// </summary>
        private const int RequiredActiveHoursBeforeDataCanBeUsed = 1;

        private readonly TimeSpan _simulatedAidActiveTime = TimeSpan.FromDays(731);
        /// <summary>
        /// Looked up by the number of base presets and then indexed by preset index, so sample data
        /// needs 1 to 4 base presets with indexes from 0 to 3. Any other count throws
        /// KeyNotFoundException. Each row sums to 1.0.
        /// </summary>
        private readonly Dictionary<int, double[]> _simulatedPresetUsagePercentagesPerNumberOfPresets = new Dictionary<int, double[]>
        {
            { 1, new[] { 1.00, 0, 0, 0 } },
            { 2, new[] { 0.75, 0.25, 0, 0 } },
            { 3, new[] { 0.60, 0.25, 0.15, 0 } },
            { 4, new[] { 0.60, 0.20, 0.15, 0.05 } },
        };

        /// <summary>
        /// Each sub-service receives raw parameter values, simulated-load calls and recompute calls
        /// from this service, and adds its own parameter ids to GetParameterIdentifiers.
        /// </summary>
        [SubMembersNeedDependencies]
        private IEnumerable<IDataLogGlobalDataSubService> _subServices;

        #region Imported Dependencies

        /// <summary>
        /// Optional. When it is absent, OnCommitingFeatureChangesAsync returns without acting.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDataLogFeature _dataLogFeature;

        /// <summary>
        /// Optional. When it is null, ClearDataLogAsync and EnableDataLogAsync finish without doing
        /// anything.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDataLog _dataLogFirmwareService;

        #endregion

        /// <summary>
        /// Values are fractions from 0 to 1, not percents; GetPercentageOfTimeInPreset scales them.
        /// </summary>
        public IDictionary<int, double> PresetUsagePercentages { get; private set; } = new Dictionary<int, double>();

        public TimeSpan TotalAidActiveTime { get; private set; } = TimeSpan.Zero;

        public TimeSpan TimeSinceDataLogWasLastReset { get; private set; } = TimeSpan.Zero;

        public DateTimeOffset StartDate { get; private set; } = DateTime.UtcNow;

        /// <summary>
        /// The constructor overwrites this default with the injected clock's time.
        /// </summary>
        public DateTimeOffset EndDate { get; private set; } = DateTime.UtcNow;

        public TimeSpan TimePerBatteryComplete { get; protected set; } = TimeSpan.Zero;

        public TimeSpan TimePerBatteryRecent { get; private set; } = TimeSpan.Zero;

        public TimeSpan AverageDailyUsage { get; private set; } = TimeSpan.Zero;

        public MaxEnvironmentGainAdaptationData MaxEnvironmentGainAdaptationData { get; } = new MaxEnvironmentGainAdaptationData
        {
            MachineNoise = -20,
            NoiseManagement = -20,
            NoiseOnly = -20,
            Quiet = -20,
            WindNoise = -20,
            WindNoisePdiSupported = -40,
        };

        /// <summary>
        /// Wall-clock span from StartDate to EndDate or to now;
        /// CalculateAverageDailyUsageInHoursPerDay divides by its days.
        /// </summary>
        protected TimeSpan _usageTime;

        protected IReadOnlyList<int> _basePresetIndexes;
        /// <summary>
        /// Base indexes followed by hidden ones. This order sets preset creation order. LoadData
        /// also uses the count as an array size and the indexes as array positions, so the indexes
        /// are expected to run from 0 to count-1.
        /// </summary>
        protected IEnumerable<int> _availablePresetIndexes;
        protected IReadOnlyList<int> _hiddenPresetIndexes;

        [SubMembersNeedDependencies]
        protected IDataLogServicePreset _averageDataLogPreset;

        private readonly ICurrentTimeAccess _currentTimeAccess;
        /// <summary>
        /// Snapshot of the clock, refreshed only by RecalculateStatistics; the sample data uses it
        /// as its reference time.
        /// </summary>
        private DateTimeOffset _utcNow;

        public BasicDataLogService(
            IEnumerable<int> basePresetIndexes,
            IEnumerable<int> hiddenPresetIndexes,
            bool useSampleLogData,
            Func<int, IBasicDataLogService, IDataLogPresetParameterIdProvider, IDataLogServicePreset> createPresetDataFunc,
            Func<IBasicDataLogService, IDataLogPresetParameterIdProvider, IDataLogServicePreset> createAllPresetAveragePresetDataFunc,
            bool supportsSpeechUsedAsNormal,
            bool supportsNormalDerivedFromSpeechAndMachine,
            bool supportsSpeechInNoiseAndNoiseCombined,
            int simulatedBatteryLifeInHours,
            ICurrentTimeAccess currentTimeAccess,
            bool isPiccolo,
            IDataLogParameterIdProvider parameterIdProvider,
            IEnumerable<Type> serializableTypesOverride = null,
            Func<IBasicDataLogService, IEnumerable<IDataLogGlobalDataSubService>> createSubServicesFunc = null)
            : base(useSampleLogData, isPiccolo, parameterIdProvider, serializableTypesOverride)
        {
            // Only the base index list goes through the null-or-empty check here.
            _basePresetIndexes = basePresetIndexes.ThrowIfNullOrEmpty(nameof(basePresetIndexes)).AsReadOnlyList();
            _hiddenPresetIndexes = hiddenPresetIndexes.AsReadOnlyList();
            _availablePresetIndexes = _basePresetIndexes.Concat(_hiddenPresetIndexes);

            _simulatedBatteryLifeInHours = simulatedBatteryLifeInHours;

            SupportsNormalDerivedFromSpeechAndMachine = supportsNormalDerivedFromSpeechAndMachine;
            SupportsSpeechUsedAsNormal = supportsSpeechUsedAsNormal;
            SupportsSpeechInNoiseAndNoiseCombined = supportsSpeechInNoiseAndNoiseCombined;

            // CreatePresets reads _availablePresetIndexes and _isPiccolo, so this call must come
            // after the index fields above are set.
            CreatePresets(
                createPresetDataFunc.ThrowIfNull(nameof(createPresetDataFunc)),
                createAllPresetAveragePresetDataFunc.ThrowIfNull(nameof(createAllPresetAveragePresetDataFunc)));

            // Sub-services are created with this instance before _currentTimeAccess is assigned,
            // but after Presets exists.
            CreateSubServices(createSubServicesFunc);

            _currentTimeAccess = currentTimeAccess;
            _utcNow = currentTimeAccess.UtcNow;
            EndDate = _utcNow;
        }

        [SubMembersNeedDependencies]
        [FulfillsDependencies]
        public IPresetCollection<IDataLogServicePreset> Presets { get; private set; }

        /// <summary>
        /// Built again on each access by removing the presets whose index is hidden.
        /// </summary>
        public IPresetCollection<IDataLogServicePreset> BasePresets => new PresetCollection<IDataLogServicePreset>(Presets.Where(x => !_hiddenPresetIndexes.Contains(x.PresetIndex)));

        public int BatteryChangeCount { get; private set; }

        public bool EndDateIsValid => StartDate <= EndDate;

        /// <summary>
        /// For example, 0h59m since the reset gives false and 1h00m gives true. This flag gates
        /// battery counts, preset shares and the derived time spans.
        /// </summary>
        public bool HasSufficientData => TimeSinceDataLogWasLastReset.TotalHours >= RequiredActiveHoursBeforeDataCanBeUsed;

        public bool SupportsNormalDerivedFromSpeechAndMachine { get; }

        public bool SupportsSpeechUsedAsNormal { get; }

        public bool SupportsSpeechInNoiseAndNoiseCombined { get; }

        /// <summary>
        /// True only for live data, meaning data that was neither loaded from storage nor
        /// simulated.
        /// </summary>
        public bool CanClearDataLog => !IsDataRetrieved && !IsDataSimulated;

        public IDataLogServicePreset AverageDataLogServicePreset => _averageDataLogPreset;

        /// <summary>
        /// Null puts no ordering constraint on this listener.
        /// </summary>
        public IReadOnlyList<Type> NeedsToRunAfter => null;

        public int GetPercentageOfTimeInPreset(int? presetIndex)
        {
            // A null index yields 100. Otherwise the stored fraction is scaled and rounded away
            // from zero; for example, 0.125 becomes 12.5 and then 13. An index that has no entry
            // throws KeyNotFoundException.
            return Convert.ToInt32(Math.Round((!presetIndex.HasValue ? 1.0 : PresetUsagePercentages[presetIndex.Value]) * 100.0, MidpointRounding.AwayFromZero));
        }

        public void RecalculateStatistics()
        {
            // Retrieved or simulated data keeps its stored EndDate. Live data moves EndDate to now
            // and recomputes the average, while TimeSinceDataLogWasLastReset stays as it is.
            if (!IsDataRetrieved && !IsDataSimulated)
            {
                _utcNow = (DateTimeOffset)_currentTimeAccess.UtcNow;
                _usageTime = _utcNow - StartDate;
                EndDate = _utcNow;
                ComputeTimeDependentStatistics();
            }
        }
        public async Task ClearDataLogAsync()
        {
            if (_dataLogFirmwareService == null)
                return;

            await _dataLogFirmwareService.ClearAsync().ConfigureAwait(false);
        }

        public async Task EnableDataLogAsync()
        {
            if (_dataLogFirmwareService == null)
                return;

            await _dataLogFirmwareService.EnableAsync().ConfigureAwait(false);
        }

        public override void Serialize(Stream target, ISerializationStrategy serializationStrategy)
        {
            // Only the flags, EndDate, raw parameter values and per-preset bytes are stored;
            // Deserialize recomputes the derived statistics from them.
            var entity = new DataLogServiceEntityV1
            {
                IsDataSimulated = IsDataSimulated,
                EndDate = EndDate,
                ParameterValues = _parameterValues,
                PresetsAsByteArray = new Dictionary<int, byte[]>()
            };

            foreach (var preset in Presets)
            {
                using (var memoryStream = new MemoryStream())
                {
                    preset.Serialize(memoryStream, serializationStrategy);
                    // The dictionary is keyed by PresetIndex, so two presets with the same index
                    // make Add throw ArgumentException.
                    entity.PresetsAsByteArray.Add(preset.PresetIndex, memoryStream.ToArray());
                }
            }

            GetSerializer(serializationStrategy).Serialize(entity, target);
        }

        public override void Deserialize(Stream source, ISerializationStrategy serializationStrategy)
        {
            DataLogServiceEntityV1 serializationEntity = GetSerializer(serializationStrategy).Deserialize(source);

            // Loaded data always counts as either retrieved or simulated, so afterwards
            // CanClearDataLog is false and RecalculateStatistics does nothing.
            IsDataRetrieved = !serializationEntity.IsDataSimulated;
            IsDataSimulated = serializationEntity.IsDataSimulated;
            EndDate = serializationEntity.EndDate;
            _parameterValues = serializationEntity.ParameterValues;

            // Simulated data ignores the stored parameter values. When there are no values,
            // StartDate collapses onto EndDate and the method returns before the preset loop, so
            // the presets are not deserialized.
            if (IsDataSimulated)
            {
                LoadSampleData();
            }
            else if (_parameterValues == null)
            {
                StartDate = EndDate;
                return;
            }
            else
            {
                LoadData();
            }

            foreach (var preset in Presets)
            {
                // Every current preset needs a stored entry; a missing index throws
                // KeyNotFoundException.
                using (var memoryStream = new MemoryStream(serializationEntity.PresetsAsByteArray[preset.PresetIndex]))
                {
                    preset.Deserialize(memoryStream, serializationStrategy);
                }
            }
        }

        protected override void LoadSampleData()
        {
            LoadSampleUsageData();

            LoadSampleBatteryData();

            LoadSamplePresetUsageData();

            // Sub-services fill their simulated values without calculations; the loop tolerates a
            // null _subServices.
            foreach (IDataLogGlobalDataSubService subService in _subServices ?? Enumerable.Empty<IDataLogGlobalDataSubService>())
            {
                subService.LoadSimulatedDataWithoutCalculations();
            }
        }

        protected override void LoadData()
        {
            // Each counter has an hours part and a seconds part. For Piccolo the hours parameter
            // is read as whole hours; otherwise it is read as seconds and converted to hours.
            // Convert.ToInt32 rounds to the nearest even number, so 9000 s, which is 2.5 h, gives
            // 2.
            int aidOnTimeseconds = Convert.ToInt32(_parameterValues[_parameterIdProvider.AidOnTimeSeconds], CultureInfo.InvariantCulture);
            int aidOnTimeHours;
            if (_isPiccolo)
            {
                aidOnTimeHours = Convert.ToInt32(_parameterValues[_parameterIdProvider.AidOnTimeHours], CultureInfo.InvariantCulture);
            }
            else
            {
                var computeAidOnTimeHours = TimeSpan.FromSeconds(Convert.ToDouble(_parameterValues[_parameterIdProvider.AidOnTimeHours], CultureInfo.InvariantCulture));
                aidOnTimeHours = Convert.ToInt32(computeAidOnTimeHours.TotalHours, CultureInfo.InvariantCulture);
            }

            int resetTimeSeconds = Convert.ToInt32(_parameterValues[_parameterIdProvider.AidLastResetTimeSeconds], CultureInfo.InvariantCulture);
            int resetTimeHours;
            if (_isPiccolo)
            {
                resetTimeHours = Convert.ToInt32(_parameterValues[_parameterIdProvider.AidLastResetTimeHours], CultureInfo.InvariantCulture);
            }
            else
            {
                var computeResetTimeHours = TimeSpan.FromSeconds(Convert.ToDouble(_parameterValues[_parameterIdProvider.AidLastResetTimeHours], CultureInfo.InvariantCulture));
                resetTimeHours = Convert.ToInt32(computeResetTimeHours.TotalHours, CultureInfo.InvariantCulture);
            }

            // When the reset point lies past the on-time, the reset point is clamped to the
            // on-time; for example, a reset at 10 h with an on-time of 8 h becomes 8 h, so the
            // time since reset is zero and never negative.
            double actualAidResetTime = resetTimeHours + TimeSpan.FromSeconds(resetTimeSeconds).TotalHours;
            double actualAidOnTime = aidOnTimeHours + TimeSpan.FromSeconds(aidOnTimeseconds).TotalHours;
            if (actualAidResetTime > actualAidOnTime)
            {
                resetTimeHours = aidOnTimeHours;
                resetTimeSeconds = aidOnTimeseconds;
            }

            // Combines hours and seconds; for example, on-time 100 h plus 1800 s and reset 40 h
            // plus 600 s give 60 h plus 1200 s, which is 60h20m.
            TimeSinceDataLogWasLastReset = new TimeSpan(0, aidOnTimeHours - resetTimeHours, 0, aidOnTimeseconds - resetTimeSeconds);
            TotalAidActiveTime = new TimeSpan(0, aidOnTimeHours, 0, aidOnTimeseconds);

            int batteryChangeCount = Convert.ToInt32(_parameterValues[_parameterIdProvider.BatteryChargeCycleCount], CultureInfo.InvariantCulture);
            // HasSufficientData depends on the value set just above, so this must follow it. With
            // less than an hour logged, the count is zero.
            BatteryChangeCount = HasSufficientData ? batteryChangeCount : 0;

            // The stored value must be a DateTimeOffset or the cast throws. StartDate is the clear
            // time in UTC, and _usageTime runs from it to the deserialized EndDate.
            var result = (DateTimeOffset)_parameterValues[_parameterIdProvider.DataLogClearedTime];
            StartDate = result.UtcDateTime;

            _usageTime = EndDate - StartDate;

            // For Piccolo the value is read as hours; for other devices it is read as seconds.
            var batteryLifeSeconds = Convert.ToDouble(_parameterValues[_parameterIdProvider.AverageBatteryLife], CultureInfo.InvariantCulture);
            TimeSpan timePerBatteryRecent;
            if (_isPiccolo)
            {
                timePerBatteryRecent = TimeSpan.FromHours(batteryLifeSeconds);
            }
            else
            {
                timePerBatteryRecent = TimeSpan.FromSeconds(batteryLifeSeconds);
            }

            TimePerBatteryRecent = GetTimeSpanBasedOnDataAmountLogged(timePerBatteryRecent);

            // The array is sized by all available indexes but filled only at base index positions,
            // so hidden presets keep 0. The stored value is either a List of double, which is
            // rounded to int, or a List of int; any other type makes the cast throw
            // InvalidCastException.
            var ticksPerPreset = new int[_availablePresetIndexes.Count()];
            List<double> memoryPresetUsagePercentage = _parameterValues[_parameterIdProvider.MemoryPresetUsagePercentage] as List<double>;
            if (memoryPresetUsagePercentage == null)
            {
                var presetTicks = (List<int>)_parameterValues[_parameterIdProvider.MemoryPresetUsagePercentage];
                foreach (int presetIndex in _basePresetIndexes)
                    ticksPerPreset[presetIndex] = presetTicks[presetIndex];
            }
            else
            {
                foreach (int presetIndex in _basePresetIndexes)
                    ticksPerPreset[presetIndex] = Convert.ToInt32(memoryPresetUsagePercentage[presetIndex], CultureInfo.InvariantCulture);
            }
            // ComputePresetPercentages reads HasSufficientData, so it must run after
            // TimeSinceDataLogWasLastReset is set.
            ComputePresetPercentages(ticksPerPreset);

            var batteryChangeTimeStampSinceStart = Convert.ToDouble(_parameterValues[_parameterIdProvider.BatteryChangeTimeStamp], CultureInfo.InvariantCulture);

            TimeSpan timestampSinceStart;
            if (_isPiccolo)
            {
                timestampSinceStart = TimeSpan.FromHours(batteryChangeTimeStampSinceStart);
            }
            else
            {
                timestampSinceStart = TimeSpan.FromSeconds(batteryChangeTimeStampSinceStart);
            }

            var resetTimestampSinceStart = new TimeSpan(0, resetTimeHours, 0, resetTimeSeconds);
            // Battery time counted from the last reset point; a timestamp before the reset gives
            // zero instead of a negative span.
            var fullCycleBatteryTimeSinceLastReset = timestampSinceStart - resetTimestampSinceStart;
            if (fullCycleBatteryTimeSinceLastReset < TimeSpan.Zero)
            {
                fullCycleBatteryTimeSinceLastReset = TimeSpan.Zero;
            }

            // Divides by the BatteryChangeCount set above, so that count must be assigned first.
            TimePerBatteryComplete = GetTimeSpanBasedOnDataAmountLogged(CalculateTimePerBatteryComplete(fullCycleBatteryTimeSinceLastReset.TotalHours));

            // Sub-services receive the raw values before ComputeTimeDependentStatistics, so their
            // recomputation works on loaded data.
            foreach (IDataLogGlobalDataSubService subService in _subServices)
            {
                subService.LoadDataParameterValuesWithoutCalculations(_parameterValues);
            }

            ComputeTimeDependentStatistics();
        }

        protected override void ComputeTimeDependentStatistics()
        {
            // RecalculateStatistics also reaches this with a live _usageTime, so the average is
            // rebuilt each time without the sub-services reloading anything.
            AverageDailyUsage = GetTimeSpanBasedOnDataAmountLogged(CalculateAverageDailyUsageInHoursPerDay());
            foreach (IDataLogGlobalDataSubService subService in _subServices)
            {
                subService.ComputeTimeDependentStatistics();
            }
        }

        protected override IReadOnlyCollection<ParameterIdentifier> GetParameterIdentifiers()
        {
            // Fixed global parameter ids; each sub-service's ids are appended after them, and
            // duplicates are not removed.
            var result = new List<ParameterIdentifier>
            {
                _parameterIdProvider.AidOnTimeHours,
                _parameterIdProvider.AidOnTimeSeconds,
                _parameterIdProvider.AidLastResetTimeHours,
                _parameterIdProvider.AidLastResetTimeSeconds,
                _parameterIdProvider.BatteryChargeCycleCount,
                _parameterIdProvider.DataLogClearedTime,
                _parameterIdProvider.AverageBatteryLife,
                _parameterIdProvider.MemoryPresetUsagePercentage,
                _parameterIdProvider.BatteryChangeTimeStamp
            };
            foreach (IDataLogGlobalDataSubService subService in _subServices ?? Array.Empty<IDataLogGlobalDataSubService>())
            {
                result.AddRange(subService.ParameterIdsUsedForThisSubService);
            }

            return result;
        }

        protected override void InitializePresetData()
        {
            foreach (IDataLogServicePreset preset in Presets)
            {
                // Only presets derived from DataLogServicePresetBase are initialized; other
                // implementations are skipped.
                DataLogServicePresetBase dataLogServicePresetBase = preset as DataLogServicePresetBase;
                dataLogServicePresetBase?.InitializePresetData();
            }
        }

        private void CreateSubServices(Func<IBasicDataLogService, IEnumerable<IDataLogGlobalDataSubService>> createSubServicesFunc)
        {
            if (createSubServicesFunc == null)
            {
                // An empty array lets the loops without a null check run over no sub-services.
                _subServices = Array.Empty<IDataLogGlobalDataSubService>();
                return;
            }

            _subServices = createSubServicesFunc(this);
        }

        private void CreatePresets(
            Func<int, IBasicDataLogService, IDataLogPresetParameterIdProvider, IDataLogServicePreset> createPresetDataFunc,
            Func<IBasicDataLogService, IDataLogPresetParameterIdProvider, IDataLogServicePreset> createAllPresetAveragePresetDataFunc)
        {
            var presets = new List<IDataLogServicePreset>();
            // Each preset gets a parameter id provider for its own index, either the Piccolo kind
            // or the Ssi kind.
            foreach (var index in _availablePresetIndexes)
            {
                IDataLogPresetParameterIdProvider presetParameterIdProvider;
                if (_isPiccolo)
                {
                    presetParameterIdProvider = new PiccoloDataLogPresetParameterIdProvider(index);
                }
                else
                {
                    presetParameterIdProvider = new SsiDataLogPresetParameterIdProvider(index);
                }

                presets.Add(createPresetDataFunc(index, this, presetParameterIdProvider));
            }

            Presets = new PresetCollection<IDataLogServicePreset>(presets);

            IDataLogPresetParameterIdProvider parameterIdProvider;
            if (_isPiccolo)
            {
                // The all-preset average uses a provider built for index 0.
                parameterIdProvider = new PiccoloDataLogPresetParameterIdProvider(0);
            }
            else
            {
                parameterIdProvider = new SsiDataLogPresetParameterIdProvider(0);
            }

            _averageDataLogPreset = createAllPresetAveragePresetDataFunc(this, parameterIdProvider);
        }

        private void LoadSampleUsageData()
        {
            TotalAidActiveTime = _simulatedAidActiveTime;
            // StartDate is 60 days before now. When EndDate is earlier than that, for example
            // after deserialization, StartDate is set 60 days before EndDate instead, and
            // _usageTime is still measured up to now.
            StartDate = _utcNow.AddDays(-SimulatedDaysOfUse);
            if (StartDate > EndDate)
            {
                StartDate = EndDate.AddDays(-SimulatedDaysOfUse);
            }

            _usageTime = _utcNow - StartDate;
            // 60 × 14 gives 840 hours; over exactly 60 days of usage time this averages to 14
            // hours a day.
            TimeSinceDataLogWasLastReset = new TimeSpan(0, SimulatedDaysOfUse * SimulatedHoursPerDay, 0, 0);
        }

        private void LoadSampleBatteryData()
        {
            // Integer division; for example, a battery life of 100 h gives 840 / 100 = 8 changes.
            BatteryChangeCount = (SimulatedDaysOfUse * SimulatedHoursPerDay) / _simulatedBatteryLifeInHours;
            TimePerBatteryRecent = new TimeSpan(0, _simulatedBatteryLifeInHours, 0, 0);
        }

        private void LoadSamplePresetUsageData()
        {
            PresetUsagePercentages = new Dictionary<int, double>();
            // For example, the base indexes 0, 1 and 2 get 0.60, 0.25 and 0.15; hidden presets get
            // 0.
            double[] simulatedPresetUsagePercentages = _simulatedPresetUsagePercentagesPerNumberOfPresets[_basePresetIndexes.Count];
            foreach (int i in _basePresetIndexes)
            {
                PresetUsagePercentages[i] = simulatedPresetUsagePercentages[i];
            }

            foreach (int i in _hiddenPresetIndexes)
            {
                PresetUsagePercentages[i] = 0;
            }
        }

        private TimeSpan CalculateAverageDailyUsageInHoursPerDay()
        {
            double computeAverage = 0;
            // Zero usage time leaves the average at 0. Under one day, the total hours since reset
            // are used without dividing; otherwise they are divided by the days, so 840 h over 60
            // days gives 14.
            if (_usageTime.TotalDays != 0)
            {
                if (_usageTime.TotalDays < 1)
                {
                    computeAverage = TimeSinceDataLogWasLastReset.TotalHours;
                }
                else
                {
                    computeAverage = TimeSinceDataLogWasLastReset.TotalHours / _usageTime.TotalDays;
                }
            }

            // Values strictly between 0 and 0.5 are kept exact. Others are rounded to whole hours
            // away from zero, so 0.3 stays 0.3 while 2.5 becomes 3 and 0.5 becomes 1.
            if (!(computeAverage > 0 && computeAverage < 0.5))
            {
                computeAverage = Math.Round(computeAverage, MidpointRounding.AwayFromZero);
            }

            var result = TimeSpan.FromHours(computeAverage);
            // An average above 24 hours, or a StartDate after EndDate, is reported as -1 hour.
            if (result.TotalHours > 24 || StartDate > EndDate)
            {
                result = new TimeSpan(0, -1, 0, 0);
            }

            return result;
        }

        private void ComputePresetPercentages(IReadOnlyList<int> ticksPerPreset)
        {
            // The same dictionary is cleared and refilled instead of replaced.
            PresetUsagePercentages.Clear();

            double totalTicks = ticksPerPreset.Sum();
            foreach (int basePresetIndex in _availablePresetIndexes)
            {
                // All shares are zero when no ticks are logged or data is insufficient. Otherwise
                // each index gets its share of the total; for example, ticks [30, 10, 0] give
                // 0.75, 0.25 and 0.
                if ((totalTicks == 0) || !HasSufficientData)
                {
                    PresetUsagePercentages[basePresetIndex] = 0;
                }
                else
                {
                    PresetUsagePercentages[basePresetIndex] = ticksPerPreset[basePresetIndex] / totalTicks;
                }
            }
        }

        private TimeSpan CalculateTimePerBatteryComplete(double fullCycleBatteryHoursSinceLastReset)
        {
            int hours = 0;
            // With no battery changes the result is zero hours.
            if (BatteryChangeCount != 0) 
            {
                // For example, 250 h over 4 changes is 62.5, which rounds away from zero to 63
                // hours.
                hours = (int)Math.Round(fullCycleBatteryHoursSinceLastReset / BatteryChangeCount, MidpointRounding.AwayFromZero);
            }
            
            return new TimeSpan(0, hours, 0, 0);
        }

        private TimeSpan GetTimeSpanBasedOnDataAmountLogged(TimeSpan currentTimeSpan)
        {
            // Below the one-hour threshold every derived span reads as zero.
            if (!HasSufficientData)
            {
                return new TimeSpan(0, 0, 0, 0);
            }

            return currentTimeSpan;
        }

        private ISerializer<DataLogServiceEntityV1> GetSerializer(ISerializationStrategy serializationStrategy)
        {
            // One serializer is cached for each strategy type in a shared application cache, so
            // later calls reuse it.
            return _applicationCache.GetCache<Type, ISerializer<DataLogServiceEntityV1>>("DataLogServiceSerializers", 1).AddOrGetExisting(serializationStrategy.GetType(),
                () => serializationStrategy.GetSerializer<DataLogServiceEntityV1>(_serializableTypesOverride ?? new[] { typeof(DataLogServiceEntityV1) }));
        }

        #region ICommitFeatureChangesListener Members

        public async Task OnCommitingFeatureChangesAsync(ReadOnlyModeledInstrumentValues pendingParameterValues)
        {
            // Acts only for live, non-Piccolo data, and only when the pending logging value is a
            // bool set to false; a missing feature, a missing parameter or a non-bool value
            // returns early. The log is cleared only when the device currently reads logging as
            // enabled.
            if (IsDataSimulated)
                return;

            if (_isPiccolo)
                return;

            var dataLogParameter = _dataLogFeature?.IsDataLoggingEnabled?.PositionMap.ParameterIdentifiers.FirstOrDefault();

            if (!dataLogParameter.HasValue)
                return;

            object pendingValue;
            if (!pendingParameterValues.TryGetValue(dataLogParameter.Value, out pendingValue) || !(pendingValue is bool))
                return;

            bool pendingDataLogValue = (bool)pendingValue;
            if (pendingDataLogValue)
                return;

            // If we're ever disabling data logging, check to see if data logging was enabled previously first.
            if (await _digitalParameterAccess.ReadValueAsync<bool>(dataLogParameter.Value, verify: true).ConfigureAwait(false))
            {
                await ClearDataLogAsync().ConfigureAwait(false);
            }
        }

        #endregion
        /// <summary>
        /// Returns the first sub-service with this interface, or null when there is none.
        /// </summary>
        public IEdgeModeActivationDataLogSubService EdgeModeActivationDataLogSubService => _subServices.OfType<IEdgeModeActivationDataLogSubService>().FirstOrDefault();
    }
}
